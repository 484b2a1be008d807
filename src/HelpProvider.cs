/*
 * Opens a topic in a compiled help file when the Help command runs on a WPF element that carries a
 * HelpKeyword attached value. The static constructor binds ApplicationCommands.Help at class level
 * for every FrameworkElement. CanExecute enables the command only when the element has a keyword.
 * Execute passes that keyword as the topic ID.
 */
using System.Windows;
using System.Windows.Input;
using WinForms = System.Windows.Forms;

namespace OBRELIA.Obdario.DiagnosticTool {
	static class HelpProvider {
		/// <summary>
		/// Runs before HelpKeywordProperty is first read, so setting a keyword in markup also
		/// installs the binding.
		/// </summary>
		static HelpProvider() {
			CommandManager.RegisterClassCommandBinding(typeof(FrameworkElement), new CommandBinding(
				ApplicationCommands.Help, 
				new ExecutedRoutedEventHandler(OnExecuted), 
				new CanExecuteRoutedEventHandler(OnCanExecute)));
		}

		static void OnCanExecute(object sender, CanExecuteRoutedEventArgs e) {
			if (GetHelpKeyword(sender as FrameworkElement) != null) {
				e.CanExecute = true;
			}
		}

		static void OnExecuted(object sender, ExecutedRoutedEventArgs e) {
			WinForms.Help.ShowHelp(null, "../MEKConfigTool.chm",
				WinForms.HelpNavigator.TopicId, GetHelpKeyword(sender as FrameworkElement));
		}

		public static readonly DependencyProperty HelpKeywordProperty =
			DependencyProperty.RegisterAttached("HelpKeyword", typeof(string), typeof(HelpProvider));

		public static string GetHelpKeyword(DependencyObject obj) {
			return (string)obj.GetValue(HelpKeywordProperty);
		}

		public static void SetHelpKeyword(DependencyObject obj, string value) {
			obj.SetValue(HelpKeywordProperty, value);
		}
	}
}
