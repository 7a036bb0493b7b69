// Stand-in for the installer host's controls (Xeam.Base.UI.Controls): page host and feature tree.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;

namespace Xeam.Base.UI.Controls
{
    /// <summary>
    /// Shows the current page of the window's view model (its CurrentPage property).
    /// </summary>
    public class PageTransitionControl : ContentControl
    {
        public PageTransitionControl()
        {
            SetBinding(ContentProperty, new Binding("CurrentPage"));
        }
    }

    /// <summary>
    /// Tree of selectable features; shows the Features of its data context.
    /// </summary>
    public class TwoModeSelectionTreeControl : TreeView
    {
        public TwoModeSelectionTreeControl()
        {
            SetBinding(ItemsSourceProperty, new Binding("Features"));
            ItemTemplate = new DataTemplate
            {
                VisualTree = CreateCheckBox()
            };
        }

        private static FrameworkElementFactory CreateCheckBox()
        {
            var checkBox = new FrameworkElementFactory(typeof(CheckBox));
            checkBox.SetBinding(ContentControl.ContentProperty, new Binding("Title"));
            checkBox.SetBinding(ToggleButton.IsCheckedProperty, new Binding("IsSelected"));
            return checkBox;
        }
    }
}
