/*
 * Contract for a window-style view bound to a model of type T. It covers modal or modeless
 * showing, focus, window state and data context, plus flags for closure and whether execution
 * continues.
 */
using System.Windows;

namespace Brimeto.AuthAPI.View
{
    public interface ICMLView<T>
    {
        T Model { get; set; }
        void Show();
        bool? ShowDialog();
        bool Focus();
        WindowState WindowState { get; set; }
        object DataContext { get; set; }
        bool ContinueExecution { get; set; }
        bool IsModal { get; }
        void ExecuteOnClick();
        bool IsClosed { get; set; }
    }
}
