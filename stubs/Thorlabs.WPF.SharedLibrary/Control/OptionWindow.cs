// Replaces Thorlabs' shared library (Thorlabs.WPF.SharedLibrary): the options by name, and the chosen one's view
// beside them, made from its ViewType with its Params.
using System;
using System.Windows;
using System.Windows.Controls;
using Thorlabs.WPF.SharedLibrary.Option;

namespace Thorlabs.WPF.SharedLibrary.Control
{
    public class OptionWindow : Window
    {
        public OptionWindow(OptionService optionService)
        {
            Width = 480;
            Height = 320;
            var view = new ContentControl { Margin = new Thickness(10) };
            var options = new ListBox { ItemsSource = optionService.Options, DisplayMemberPath = "DisplayName" };
            options.SelectionChanged += (sender, e) =>
            {
                var option = (OptionModel)options.SelectedItem;
                view.Content = Activator.CreateInstance(option.ViewType, option.Params);
            };
            options.SelectedIndex = 0;

            var panel = new DockPanel();
            DockPanel.SetDock(options, Dock.Left);
            panel.Children.Add(options);
            panel.Children.Add(view);
            Content = panel;
        }
    }
}
