/*
 * Tray menu commands that act on the application's main window. Each is a subclass of a shared
 * base that looks up that window on every call and reports every command as always executable. The
 * show and exit commands swallow any exception. The color commands read the color to apply from
 * the SendColor attached property on the clicked menu item's icon, and the feature and
 * notifications commands steer the window's pages.
 */
using System;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace QuaveBex
{
    public abstract class TrayMainWindowCommand : ICommand
    {
        public abstract void Execute(object parameter);

        /// <summary>
        /// No condition is checked, and CanExecuteChanged starts as an empty delegate that is never
        /// raised here, so bound menu items stay enabled.
        /// </summary>
        public bool CanExecute(object parameter)
        {
            return true;
        }
        public event System.EventHandler CanExecuteChanged = delegate { };

        protected MainWindow MainForm
        {
            get
            {
                // The cast assumes the application's main window is a MainWindow, and the window
                // is looked up afresh on each access rather than cached.
                return (MainWindow)System.Windows.Application.Current.MainWindow;
            }
        }
    }

    public class TrayShowCommand : TrayMainWindowCommand
    {
        public override void Execute(object parameter)
        {
            try
            {
                MainForm.Show();
                MainForm.Activate();
            }catch
            {
            }
        }
    }


    public class TraySetColorCommand : TrayMainWindowCommand
    {
        public override void Execute(object parameter)
        {
            if (parameter is MenuItem)
            {
                MenuItem menu_item = (MenuItem)parameter;
                if (menu_item.Icon != null)
                {
                    // The icon must be an Image for this cast, and an item whose icon has no
                    // SendColor does nothing.
                    SolidColorBrush col = (SolidColorBrush)((Image)menu_item.Icon).GetValue(IconMetaProperties.SendColorProperty);
                    if (col != null)
                    {
                        LuxLight.SetSolidColor(col.Color, true, false);
                        // Unlike the colorblind command, picking a plain color also clears the
                        // active plugin.
                        MainForm.PageGeneral.ActivePlugin = null;
                    }
                }
            }
        }
    }

    public class TraySetColorblindCommand : TrayMainWindowCommand
    {
        public override void Execute(object parameter)
        {
            if (parameter is MenuItem)
            {
                MenuItem menu_item = (MenuItem)parameter;
                if (menu_item.Icon != null)
                {
                    SolidColorBrush col = (SolidColorBrush)((Image)menu_item.Icon).GetValue(IconMetaProperties.SendColorProperty);
                    if (col != null)
                    {
                        LuxLight.SetSolidColor(col.Color, true, false);
                    }
                }
            }
        }
    }

    public class TrayExitCommand : TrayMainWindowCommand
    {
        public override void Execute(object parameter)
        {
            try
            {
                // HideOnClose is set to false before Close is called, so anything that reads it
                // while the window closes sees false.
                MainForm.HideOnClose = false;
                MainForm.Close();
            } catch
            {
            }
        }
    }

    public class TrayFeatureCommand : TrayMainWindowCommand
    {
        public override void Execute(object parameter)
        {
            // The parameter object becomes the new active plugin unchanged, including when it is
            // null.
            MainForm.PageGeneral.ActivePlugin = parameter;
        }
    }

    public class TrayNotificationsCommand : TrayMainWindowCommand
    {
        public override void Execute(object parameter)
        {
            MainForm.Toolbar.SelectTabButton(MainForm.Toolbar.btnNotifications);
            // From the tray the window is usually hidden, so it is shown on that tab.
            MainForm.Show();
            MainForm.Activate();
        }
    }

}
