/*
 * Lets a grid column be hidden through a Visible property without losing its width. The static
 * constructor registers Visible with a change callback and gives Width and MinWidth coerce
 * callbacks for this type; the change callback re-runs both coercions. While Visible is false the
 * coerced values are zero, and because coercion leaves the assigned value untouched, setting
 * Visible back to true restores the width given in markup or code.
 */
using System.Windows;
using System.Windows.Controls;

namespace Brimeto.faCADes_lib.View;

public class ColumnDefinitionExtended : ColumnDefinition
{
    public static DependencyProperty VisibleProperty;

    public bool Visible
    {
        get
        {
            return (bool)GetValue(VisibleProperty);
        }
        set
        {
            SetValue(VisibleProperty, value);
        }
    }

    static ColumnDefinitionExtended()
    {
        VisibleProperty = DependencyProperty.Register("Visible", typeof(bool), typeof(ColumnDefinitionExtended), new PropertyMetadata(true, OnVisibleChanged));
        // The 1* default keeps an unset column behaving like a plain ColumnDefinition.
        ColumnDefinition.WidthProperty.OverrideMetadata(typeof(ColumnDefinitionExtended), new FrameworkPropertyMetadata(new GridLength(1.0, GridUnitType.Star), null, CoerceWidth));
        ColumnDefinition.MinWidthProperty.OverrideMetadata(typeof(ColumnDefinitionExtended), new FrameworkPropertyMetadata(0.0, null, CoerceMinWidth));
    }

    public static void SetVisible(DependencyObject obj, bool nVisible)
    {
        obj.SetValue(VisibleProperty, nVisible);
    }

    public static bool GetVisible(DependencyObject obj)
    {
        return (bool)obj.GetValue(VisibleProperty);
    }

    private static void OnVisibleChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
    {
        obj.CoerceValue(ColumnDefinition.WidthProperty);
        obj.CoerceValue(ColumnDefinition.MinWidthProperty);
    }

    private static object CoerceWidth(DependencyObject obj, object nValue)
    {
        // The overrides are registered only for this type, so the cast holds for every call.
        if (((ColumnDefinitionExtended)obj).Visible)
        {
            return nValue;
        }
        return new GridLength(0.0);
    }

    private static object CoerceMinWidth(DependencyObject obj, object nValue)
    {
        if (((ColumnDefinitionExtended)obj).Visible)
        {
            return nValue;
        }
        return 0.0;
    }
}
