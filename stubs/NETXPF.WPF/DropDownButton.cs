// Stand-in for NETXPF.WPF, an outside library that no registry serves: only the members that
// Bmark calls, written from its callers.
namespace NETXPF.WPF
{
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;

    // A button whose click opens the ContextMenu held in DropDownProperty below itself.
    public class DropDownButton : Button
    {
        public static readonly DependencyProperty DropDownProperty = DependencyProperty.Register("DropDown", typeof(ContextMenu), typeof(DropDownButton));

        protected override void OnClick()
        {
            ContextMenu menu = (ContextMenu)this.GetValue(DropDownProperty);
            if (menu != null)
            {
                menu.PlacementTarget = this;
                menu.Placement = PlacementMode.Bottom;
                menu.IsOpen = true;
            }
            base.OnClick();
        }
    }
}
