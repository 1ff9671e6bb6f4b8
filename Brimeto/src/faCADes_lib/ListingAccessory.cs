/*
 * Builds one accessory record from a tab-separated text line, filling its fields in a fixed column
 * order. It also exposes formatted strings that the current
 * ListingSettingsContainer.CompanySettings produces from the record. A private tokenizer walks the
 * split columns: missing trailing columns become empty strings, and an unparsable price becomes
 * zero. The PropertyChanged attribute weaves in change notification for the setters.
 */
using PropertyChanged;

namespace Brimeto.faCADes_lib;

[AddINotifyPropertyChangedInterface]
public class ListingAccessory
{
    public ListingAccessory(string l)
    {
        // Columns are consumed strictly left to right, so reordering these assignments shifts
        // every field after the change.
        var tokenizer = Tokenizer.Create(l);
        Section = tokenizer.Next();
        Description = tokenizer.Next();
        Brand = tokenizer.Next();
        AccessoryType = tokenizer.Next();
        AccessorySubtype = tokenizer.Next();
        Code = tokenizer.Next();
        Dimension = tokenizer.Next();
        Material = tokenizer.Next();
        Finish = tokenizer.Next();
        Note = tokenizer.Next();
        ClientCode = tokenizer.Next();
        Gama = tokenizer.Next();
        Units = tokenizer.Next();
        // Price is the fourteenth column, rounded to two places with decimal.Round's default
        // banker's rounding, so "12.345" becomes 12.34.
        Price = tokenizer.NextDecimal(2);
    }

    public string Section { get; set; }

    public string Description { get; set; }

    public string Brand { get; set; }

    public string AccessoryType { get; set; }

    public string AccessorySubtype { get; set; }

    public string Code { get; set; }

    public string Dimension { get; set; }

    public string Material { get; set; }

    public string Finish { get; set; }

    public string Note { get; set; }

    public string ClientCode { get; set; }

    public string Gama { get; set; }

    public string Units { get; set; }

    public decimal Price { get; set; }

    /// <summary>
    /// These strings are recomputed on every read from whatever CompanySettings is current, so they
    /// are never cached.
    /// </summary>
    public string ProfileString => ListingSettingsContainer.CompanySettings.ProfileString(this);

    public string BracketString => ListingSettingsContainer.CompanySettings.BracketString(this);

    public string AnchorString => ListingSettingsContainer.CompanySettings.AnchorString(this);

    public string ClampString => ListingSettingsContainer.CompanySettings.ClampString(this);

    public string ScrewString => ListingSettingsContainer.CompanySettings.ScrewString(this);

    public override string ToString()
    {
        return Description;
    }

    /// <summary>
    /// This is a mutable struct held in a local variable, so each Next call advances pos on that
    /// same copy.
    /// </summary>
    private struct Tokenizer
    {
        public int pos;
        public string[] ps;

        public static Tokenizer Create(string s)
        {
            return new Tokenizer { ps = s.Split(['\t']), pos = 0 };
        }

        public string Next()
        {
            // Once the columns run out, every further call returns an empty string rather than
            // throwing.
            return pos < ps.Length ? ps[pos++] : "";
        }

        public decimal NextDecimal(int decimalPlaces)
        {
            try
            {
                // Parsing uses the current culture. An empty or non-numeric column throws here and
                // falls through to zero.
                return decimal.Round(Convert.ToDecimal(Next()), decimalPlaces);
            }
            catch
            {
                return decimal.Round(new decimal(0), decimalPlaces);
            }
        }
    }
}
