/*
 * A WPF validation rule that converts the input to a long and accepts it only if it is not below a
 * minimum and, when MustBeEven is set, is even. The minimum comes from the static MinValues
 * dictionary, keyed by DataType and shared by every instance. Changing DataType raises change
 * notifications so bindings pick up the new minimum.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Runtime.CompilerServices;
using System.Windows.Controls;

namespace Brimeto.faCADes_lib.View
{
    public class MinLongValue : ValidationRule, INotifyPropertyChanged
    {
        public static Dictionary<string, long> MinValues = new Dictionary<string, long>();

        public event PropertyChangedEventHandler PropertyChanged;

        public long MinValue {
            get {
                // A DataType with no entry in MinValues gets a minimum of 0. For example, if "x"
                // is not registered, DataType "x" accepts 0 but rejects -1.
                if (MinValues.ContainsKey(DataType)) {
                    return MinValues[DataType];
                } else
                    return 0;
            }
        }
        public string DataType {
            get;
            set {
                if (string.Equals(field, value, System.StringComparison.Ordinal))
                    return;

                field = value;
                // MinValue has no setter and is derived from DataType, so it is announced here for
                // bindings to re-read it.
                OnPropertyChanged(nameof(this.MinValue));
                OnPropertyChanged(nameof(this.DataType));
            }
        } = "";
        public bool MustBeEven {
            get;
            set {
                if (field == value)
                    return;
                field = value;
                OnPropertyChanged(nameof(this.MustBeEven));
            }
        } = false;

        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            try {
                // Convert.ToInt64 throws on non-numeric text or out-of-range values, and the catch
                // below reports any such failure as "Not an integer".
                var num = System.Convert.ToInt64(value);
                if (num < MinValue) {
                    return new ValidationResult(false, "Too small");
                }
                // Negative odd numbers give a remainder of -1, which is still non-zero. For
                // example, -3 with MustBeEven set is rejected.
                if (MustBeEven && (num % 2) != 0) { 
                    return new ValidationResult(false, "Must be an even number");
                }
                return new ValidationResult(true, null);
            }
            catch {
                return new ValidationResult(false, "Not an integer");
            }
        }

        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
