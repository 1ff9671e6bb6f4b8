/*
 * Validation rule for WPF bindings that accepts input convertible to a 64-bit integer, not above
 * the limit stored for its DataType in the shared MaxValues table, and even when MustBeEven is
 * set. MaxValue is looked up through DataType, so changing DataType raises notifications for both
 * properties.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.Windows.Controls;

namespace Brimeto.faCADes_lib.View;

public class MaxLongValue : ValidationRule, INotifyPropertyChanged
{
    /// <summary>
    /// Shared by all instances and keyed by DataType; adding an entry later raises no MaxValue
    /// notification.
    /// </summary>
    public static Dictionary<string, long> MaxValues = new Dictionary<string, long>();

    public long MaxValue
    {
        get
        {
            // An unknown DataType gives a limit of 0, so with DataType "x" absent, input 5 fails
            // as too large while 0 and negatives pass.
            if (MaxValues.ContainsKey(DataType))
            {
                return MaxValues[DataType];
            }
            return 0L;
        }
    }

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private string dataType = "";

    public string DataType
    {
        get
        {
            return dataType;
        }
        set
        {
            // Ordinal comparison; assigning the same text raises no events.
            if (!string.Equals(dataType, value, StringComparison.Ordinal))
            {
                dataType = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(MaxValue)));
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(DataType)));
            }
        }
    }

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private bool mustBeEven = false;

    public bool MustBeEven
    {
        get
        {
            return mustBeEven;
        }
        set
        {
            if (mustBeEven != value)
            {
                mustBeEven = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(MustBeEven)));
            }
        }
    }

    [field: NonSerialized]
    [global::System.CodeDom.Compiler.GeneratedCode("PropertyChanged.Fody", "4.1.0.0")]
    public event PropertyChangedEventHandler? PropertyChanged;

    [global::System.CodeDom.Compiler.GeneratedCode("PropertyChanged.Fody", "4.1.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCode]
    protected void OnPropertyChanged(global::System.ComponentModel.PropertyChangedEventArgs eventArgs)
    {
        this.PropertyChanged?.Invoke(this, eventArgs);
    }

    public override ValidationResult Validate(object value, CultureInfo cultureInfo)
    {
        try
        {
            // Text such as "abc" or "12.5" throws here and ends in the catch as "Not an integer".
            long num = Convert.ToInt64(value);
            if (MaxValue < num)
            {
                return new ValidationResult(false, "Too large");
            }
            // The limit is checked first, so 7 with a limit of 5 reports "Too large"; a negative
            // odd number gives remainder -1 and is still rejected.
            if (MustBeEven && num % 2 != 0)
            {
                return new ValidationResult(false, "Must be an even number");
            }
            return new ValidationResult(true, null);
        }
        catch
        {
            return new ValidationResult(false, "Not an integer");
        }
    }
}
