using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.ServiceProcess;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Microsoft.Win32;
using MouseKeyboardMonitor.HotKeys;
using System.Threading;
using System.Management;
using System.Windows.Media.Imaging;
using Alnenix.Licensing.Client;
using Forms = System.Windows.Forms;
using Alnenix.SecureLockdown.Utilities;
using Alnenix.Utilities;
using System.Windows.Resources;

namespace PlayBoxConfigurationUtility
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        public const Int32 WM_NCLBUTTONDOWN = 0xA1;
        public const Int32 HT_CAPTION = 0x2;

        [System.Runtime.InteropServices.DllImport("user32.dll")]
        public static extern int SendMessage(IntPtr hWnd,        // Window handle
                               int Msg, 
                               int wParam, 
                               int lParam);

        [System.Runtime.InteropServices.DllImport("user32.dll")]
        public static extern bool ReleaseCapture();

        [System.Runtime.InteropServices.DllImport("user32.dll", SetLastError = true)]
        private static extern bool BringWindowToTop(IntPtr hWnd);

        public bool FormChanged { get; set; }
        public static string _AppName = "SecureLockdown_v2_MA";
        /// <summary>
        /// Read once when the window is created; setCancelButton and the enable logic rely on this
        /// value for the window's lifetime.
        /// </summary>
        public bool _IsSecureLockdownEnabled = SecureLockdownUtils.IsEnabled();
        private MouseKeyboardMonitor.HotKeys.HotKeySetsListener _hkSets;
        private Functions utils = new Functions();
        private KBControls kbcontrols = new KBControls();
        private bool _isFormPinned = false;
        private ObservableCollection<KBControls> _whitelist;
        private ObservableCollection<KBControls> _homapageURLs;
        private ObservableCollection<ChromeExtensions> _chromeExtensions;
        private ObservableCollection<ChromeExtensionsBuiltIn> _extBuiltIn;
        private ObservableCollection<ChromeFuncs.ChromeAppListInfo> _chromeExtensionsInstalled;
        private ObservableCollection<ChromeFuncs.ChromeAppListInfo> _appStartupList;
        private bool _isChromeExtensionsChanged = false;
        /// <summary>
        /// The machine name at startup; saveSettings compares it with the text box to decide
        /// whether to rename and restart.
        /// </summary>
        private string _systemName = Environment.MachineName;
        /// <summary>
        /// Holds a process id, not a window handle, for the Chrome instance started by
        /// launchChrome; it stays zero until one is started.
        /// </summary>
        private IntPtr _chromeProcID = IntPtr.Zero;

        private System.Windows.Threading.DispatcherTimer setMainWindowToTopTimer = new System.Windows.Threading.DispatcherTimer();
        private System.Windows.Threading.DispatcherTimer startSecureLockdown = new System.Windows.Threading.DispatcherTimer();
        private System.Windows.Threading.DispatcherTimer killControlPanel = new System.Windows.Threading.DispatcherTimer();

        public MainWindow()
        {
            this.InitializeComponent();

            // Shutdown only queues the exit, so the rest of the constructor still runs.
            if (SecureLockdownUtils.GetEdition() == "Invalid_Installation")
            {
                MessageBox.Show("Two separate editions of Secure Lockdown are installed on this system and cannot coexist.", "Alnenix PlayBox", MessageBoxButton.OK, MessageBoxImage.Error);
                Application.Current.Shutdown();
            }

            //check to see if event log source exists and create if it doesn't
            if (!EventLog.SourceExists("Alnenix PlayBox")) 
                General.CreateEventLogSource("Application", "Alnenix PlayBox");
        }

        /// <summary>
        /// setPlayBoxFirstStart runs before restoreSettings so the lists loaded there reflect the
        /// rebuilt Extensions key.
        /// </summary>
        private void Window_Initialized(object sender, EventArgs e)
        {
            this.DataContext = kbcontrols;

            setPlayBoxFirstStart();
            setExtensionsBuiltIn();
            
            restoreSettings();

            setTeamViewerConfigButton();
            setCancelButton();
            setHelpPage();
            setChromeHomePagesTab();
        }

        /// <summary>
        /// Only when the agent is enabled: stop it, remove and recreate its task with 200 ms
        /// between steps, then run it again.
        /// </summary>
        private void resetSLAgent()
        {
            if (General.GetRegVal<bool>("Software\\Alnenix\\" + _AppName, "SLAgentEnabled"))
            {
                //reset the agent task
                SecureLockdownUtils.RunSLAgentTask(false);
                SecureLockdownUtils.SetSLAgentTask(false, false);
                System.Threading.Thread.Sleep(200);
                SecureLockdownUtils.SetSLAgentTask(true, false);
                System.Threading.Thread.Sleep(200);
                SecureLockdownUtils.RunSLAgentTask(true);
            }
        }

        private void wndMainWindow_Loaded(object sender, RoutedEventArgs e)
        {
            // Intervals: the lockdown watchdog runs every 5 s, the pin-on-top timer after 10 s (it
            // stops itself), and the Control Panel closer every 1 s.
            startSecureLockdown.Interval = new TimeSpan(0, 0, 5);
            startSecureLockdown.Tick += new EventHandler(startSecureLockdown_Tick);

            setMainWindowToTopTimer.Interval = new TimeSpan(0, 0, 10);
            setMainWindowToTopTimer.Tick += new EventHandler(setMainWindowToTopTimer_Tick);

            killControlPanel.Interval = new TimeSpan(0, 0, 1);
            killControlPanel.Tick += new EventHandler(killControlPanel_Tick);

            resetForm();
            if ((bool)Properties.Settings.Default["AdminMode"])
                lblWindowTitle.Content = "Secure Lockdown PlayBox™ - Browser Edition: ADMIN MODE";
            setProductActivationComponents();

            // A device saved in the enabled state starts hidden with the unlock hotkey armed. If
            // the hotkey cannot be registered, the form stays visible.
            if (General.GetRegVal<bool>(@"Software\Alnenix\" + _AppName + "\\PlayBoxOpts", "IsPlayBoxEnabled"))
            {
                if (registerHookEvent())
                {
                    this.Hide();
                    testForInternetConnection();
                    killControlPanel.Stop();
                }
            }

            if (_IsSecureLockdownEnabled)
            {
                startSecureLockdown.Start();
                killControlPanel.Start();
                
                // One-time setup. RunOnetimeProcess is set back to 0 only at the end, so an
                // exception before that point makes the whole block run again on the next start.
                // The HKEY_LOCAL_MACHINE writes need administrator rights.
                if (General.GetRegVal<Int32>(@"Software\Alnenix\" + _AppName + "\\PlayBoxOpts", "RunOnetimeProcess") == 1)
                {
                    RegistryKey rk1 = Registry.LocalMachine.CreateSubKey(@"Software\Microsoft\TabletTip\1.7");
                    rk1.SetValue("EnableCompatibilityKeyboard", 1, RegistryValueKind.DWord);
                    rk1.Close();

                    addControlPanelOptions();

                    //remove Google update before OOB starts
                    disAllowChromeUpdates();

                    RegistryKey rk2 = Registry.CurrentUser.CreateSubKey(@"Software\Alnenix\" + _AppName);
                    rk2.SetValue("DisableSLHotkey", 1, RegistryValueKind.DWord);
                    rk2.Close();

                    // The service is touched only if it is running. A failure to stop or
                    // reconfigure it is logged as warning 1020 and does not stop the rest of the
                    // setup.
                    ServiceController wuaserv = new ServiceController("Windows Update");
                    try
                    {
                        if (wuaserv.Status == ServiceControllerStatus.Running)
                        {
                            wuaserv.Stop();
                            General.ChangeServiceStartMode(wuaserv, ServiceStartMode.Disabled);
                        }
                    }
                    catch (Exception ex)
                    {
                        EventLog log = new EventLog("Application");
                        log.Source = "Alnenix PlayBox";
                        log.WriteEntry("Windows Service Stop Error: " + ex.Message, EventLogEntryType.Warning, 1020);
                    }

                    RegistryKey rk3 = Registry.CurrentUser.CreateSubKey(@"Software\Alnenix\" + _AppName + "\\PlayBoxOpts");
                    rk3.SetValue("RunOnetimeProcess", 0, RegistryValueKind.DWord);
                    rk3.Close();

                    
                }
            }
        }

        private void setExtensionsBuiltIn()
        {
            _extBuiltIn = ExtensionsBuiltIn.GetExtensionsBuiltInList();
            dataGrdExtBuiltIn.ItemsSource = _extBuiltIn;
        }

        private void setChromeHomePagesTab()
        {
            if (!General.IsInDomain())
                tabLayoutHomepages.Visibility = Visibility.Hidden;
        }

        private void setHelpPage()
        {
            lblBuildVal.Content = System.Windows.Forms.Application.ProductVersion;
            lblSerialNoVal.Content = General.GetSystemSerialNo();
            txtMachineIDVal.Text = SecureLockdownUtils.GetRegMachineID().ToUpper();
            lblLicensedToVal.Content = SecureLockdownUtils.GetRegLicensedTo();
        }

        /// <summary>
        /// Makes up to 10 connectivity checks after a 150 ms pause, with no wait between checks;
        /// the first success ends the loop.
        /// </summary>
        private void testForInternetConnection()
        {
            bool isConnected = false;
            var result = ProgressDialog.ProgressDialog.Execute(this, "Searching for Internet Connection...", (bw) =>
            {
                System.Threading.Thread.Sleep(150);
                for (int i = 0; i < 10; i++)
                {
                    if (NetworkUtils.IsConnectedToInternet())
                    {
                        isConnected = true;
                        break;
                    }
                }
            });

            if (!isConnected)
            {
                if (chkRestartAt.IsChecked == true)
                {
                    // MasterAppPause is 1 only while the error box is open, and it is reset to 0
                    // once the box closes.
                    RegistryKey rk = Registry.CurrentUser.CreateSubKey(@"Software\Alnenix\" + _AppName);
                    rk.SetValue("MasterAppPause", 1, RegistryValueKind.DWord);
                    MessageBox.Show("Cannot connect to the Internet.", "Alnenix PlayBox", MessageBoxButton.OK, MessageBoxImage.Error);
                    rk.SetValue("MasterAppPause", 0, RegistryValueKind.DWord);
                    rk.Close();
                }
            }
        }

        /// <summary>
        /// If the registration lookup throws, the empty catch leaves every control in its XAML
        /// state.
        /// </summary>
        private void setProductActivationComponents()
        {
            try
            {
                if (RegistrationManager.GetCurrentRegistration(_AppName).IsRegistered())
                {
                    txtRSrvcsProductKey.IsEnabled = false;
                    txtRSrvcsProductKey.Text = "product is activated";
                    txtRSrvcsProductKey.Opacity = .5d;
                    btnActivate.IsEnabled = false;
                    btnActivate.Opacity = .5d;
                }
                else
                {
                    txtRSrvcsDeviceDescript.IsEnabled = false;
                    txtRSrvcsCity.IsEnabled = false;
                    txtRSrvcsCountry.IsEnabled = false;
                    txtRSrvcsPostalCode.IsEnabled = false;
                    txtRSrvcsStateCode.IsEnabled = false;
                    chkEnableRemtSrvcs.IsEnabled = false;
                }
            }
            catch
            { }
        }

        private void setMainWindowToTopTimer_Tick(object sender, EventArgs e)
        {
            // One-shot: the timer stops itself, then pins the window on top.
            setMainWindowToTopTimer.Stop();
            wndMainWindow.Topmost = true;
            _isFormPinned = true;
            setPinIcon(true);
            
        }

        private void killControlPanel_Tick(object sender, EventArgs e)
        {
            // Every second while the timer runs, an open Control Panel Explorer window (class
            // CabinetWClass) is closed.
            IntPtr fullscreenWindow = General.FindWindow("CabinetWClass", "Control Panel");
            General.CloseWindowGraceful(fullscreenWindow);
        }

        private void resetForm()
        {
            FormChanged = false;
            _isChromeExtensionsChanged = false;
            btnSave.IsEnabled = false;
        }

        private void setFormChanged()
        {
            if(btnSave != null) //if an empty form (such as menu pages), btnSave is null
                btnSave.IsEnabled = true;
            FormChanged = true;
        }

        private void Grid_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ChangedButton == MouseButton.Left)
            {
                // Releasing the capture and sending a caption button-down lets Windows run its
                // normal move loop, so the window can be dragged by this grid.
                ReleaseCapture();
                var hwnd = new System.Windows.Interop.WindowInteropHelper(this).Handle;
                SendMessage(hwnd, WM_NCLBUTTONDOWN, HT_CAPTION, 0);
            }
        }
        #region Password
        private void passBoxPassword_PasswordChanged(object sender, RoutedEventArgs e)
        {
            setFormChanged();
        }
        #endregion

        private void passBoxPasswordConfirm_PasswordChanged(object sender, RoutedEventArgs e)
        {
            setFormChanged();
        }
        #region Hotkeys
        private void cmboControlKey_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            setFormChanged();
        }
        private void cmboFuncKey_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            setFormChanged();
        }
        #endregion

        #region Chrome Lockdown Options
        #region General
        #region Intro
        private void chkAlnenixIntro_Checked(object sender, RoutedEventArgs e)
        {
            setFormChanged();
        }
        private void chkAlnenixIntro_Unchecked(object sender, RoutedEventArgs e)
        {
            setFormChanged();
        }
        #endregion

        #region Virtual Keyboard
        private void chkEnableVKeyboard_Checked(object sender, RoutedEventArgs e)
        {
            setFormChanged();
            chkVKDisableDuringLock.IsEnabled = true;
            chkVKEnableAdvKeyboard.IsEnabled = true;
        }
        private void chkEnableVKeyboard_Unchecked(object sender, RoutedEventArgs e)
        {
            setFormChanged();
            chkVKDisableDuringLock.IsEnabled = false;
            chkVKEnableAdvKeyboard.IsEnabled = false;
        }
        private void chkVKDisableDuringLock_Checked(object sender, RoutedEventArgs e)
        {
            setFormChanged();
        }
        private void txtSystemName_TextChanged(object sender, TextChangedEventArgs e)
        {
            setFormChanged();
        }
        private void chkVKDisableDuringLock_Unchecked(object sender, RoutedEventArgs e)
        {
            setFormChanged();
        }
        private void chkVKEnableAdvKeyboard_Checked(object sender, RoutedEventArgs e)
        {
            setFormChanged();
        }
        private void chkVKEnableAdvKeyboard_Unchecked(object sender, RoutedEventArgs e)
        {
            setFormChanged();
        }
        #endregion

        #region Restarts
        private void chkRestartAt_Checked(object sender, RoutedEventArgs e)
        {
            tpRestartAt.IsEnabled = true;
            setFormChanged();
        }

        private void chkRestartAt_Unchecked(object sender, RoutedEventArgs e)
        {
            tpRestartAt.IsEnabled = false;
            setFormChanged();
        }

        private void chkRestartAfter_Unchecked(object sender, RoutedEventArgs e)
        {
            updnRestartAfter.IsEnabled = false;
            lblRestartMin.IsEnabled = false;
            setFormChanged();
        }

        private void chkRestartAfter_Checked(object sender, RoutedEventArgs e)
        {
            updnRestartAfter.IsEnabled = true;
            lblRestartMin.IsEnabled = true;
            setFormChanged();
        }

        private void TimePicker_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            setFormChanged();
        }

        private void IntegerUpDown_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            setFormChanged();
        }
        #endregion
        #region Toggles
        private void chkOpenDialog_Unchecked(object sender, RoutedEventArgs e)
        {
            setFormChanged();
        }

        private void chkOpenDialog_Checked(object sender, RoutedEventArgs e)
        {
            setFormChanged();
        }

        private void chkPrinting_Checked(object sender, RoutedEventArgs e)
        {
            setFormChanged();
        }

        private void chkPrinting_Unchecked(object sender, RoutedEventArgs e)
        {
            setFormChanged();
        }

        private void chkOmniboxSearch_Unchecked(object sender, RoutedEventArgs e)
        {
            setFormChanged();
        }

        private void chkOmniboxSearch_Checked(object sender, RoutedEventArgs e)
        {
            setFormChanged();
        }

        private void chkRightClick_Checked(object sender, RoutedEventArgs e)
        {
            setFormChanged();
        }

        private void chkRightClick_Unchecked(object sender, RoutedEventArgs e)
        {
            setFormChanged();
        }

        private void chkAutoFill_Unchecked(object sender, RoutedEventArgs e)
        {
            setFormChanged();
        }

        private void chkAutoFill_Checked(object sender, RoutedEventArgs e)
        {
            setFormChanged();
        }

        private void chkChromeLogin_Checked(object sender, RoutedEventArgs e)
        {
            setFormChanged();
        }

        private void chkChromeLogin_Unchecked(object sender, RoutedEventArgs e)
        {
            setFormChanged();
        }

        private void chkWebStore_Unchecked(object sender, RoutedEventArgs e)
        {
            setFormChanged();
        }

        private void chkWebStore_Checked(object sender, RoutedEventArgs e)
        {
            setFormChanged();
        }

        private void chkExtensions_Checked(object sender, RoutedEventArgs e)
        {
            setFormChanged();
        }

        private void chkExtensions_Unchecked(object sender, RoutedEventArgs e)
        {
            setFormChanged();
        }

        private void chkSafeBrowsing_Unchecked(object sender, RoutedEventArgs e)
        {
            setFormChanged();
        }

        private void chkSafeBrowsing_Checked(object sender, RoutedEventArgs e)
        {
            setFormChanged();
        }

        private void chkSavedPasswords_Checked(object sender, RoutedEventArgs e)
        {

            setFormChanged();
        }
        private void chkSavedPasswords_Unchecked(object sender, RoutedEventArgs e)
        {
            setFormChanged();
        }

        private void chkIncognitoMode_Unchecked(object sender, RoutedEventArgs e)
        {
            setFormChanged();
        }
        /// <summary>
        /// Incognito-only implies incognito is allowed, so that box is ticked as well.
        /// </summary>
        private void chkIncognitoMode_Checked(object sender, RoutedEventArgs e)
        {
            chkAllowIncognito.IsChecked = true;
            setFormChanged();
        }
        private void chkAllowIncognito_Checked(object sender, RoutedEventArgs e)
        {
            setFormChanged();
        }

        private void chkAllowIncognito_Unchecked(object sender, RoutedEventArgs e)
        {
            setFormChanged();
        }
        private void chkKeepHistory_Unchecked(object sender, RoutedEventArgs e)
        {
            setFormChanged();
        }

        private void chkKeepHistory_Checked(object sender, RoutedEventArgs e)
        {
            setFormChanged();
        }


        private void chkDeleteCache_Checked(object sender, RoutedEventArgs e)
        {
            setFormChanged();
        }

        private void chkDeleteCache_Unchecked(object sender, RoutedEventArgs e)
        {
            setFormChanged();
        }

        private void chkDownloads_Checked(object sender, RoutedEventArgs e)
        {
            setFormChanged();
        }
        private void chkDownloads_Unchecked(object sender, RoutedEventArgs e)
        {
            setFormChanged();
        }

        private void chkAllowUpdates_Unchecked(object sender, RoutedEventArgs e)
        {
            setFormChanged();
        }

        private void chkAllowUpdates_Checked(object sender, RoutedEventArgs e)
        {
            setFormChanged();
        }
        #endregion
        #endregion

        #region Layout
        private void chkKioskMode_Unchecked(object sender, RoutedEventArgs e)
        {
            setFormChanged();

            setLayoutNormalMode("enable");

        }

        /// <summary>
        /// Kiosk mode disables the normal-mode layout controls; their values are still saved.
        /// </summary>
        private void chkKioskMode_Checked(object sender, RoutedEventArgs e)
        {
            setFormChanged();

            setLayoutNormalMode("disable");
        }
        private void chkKeepMaximized_Checked(object sender, RoutedEventArgs e)
        {
            setFormChanged();
        }

        private void chkKeepMaximized_Unchecked(object sender, RoutedEventArgs e)
        {
            setFormChanged();
        }

        private void chkFullscreen_Unchecked(object sender, RoutedEventArgs e)
        {
            setFormChanged();
        }

        private void chkFullscreen_Checked(object sender, RoutedEventArgs e)
        {
            setFormChanged();
        }

        private void chkBoormarkBar_Checked(object sender, RoutedEventArgs e)
        {
            setFormChanged();
        }

        private void chkBoormarkBar_Unchecked(object sender, RoutedEventArgs e)
        {
            setFormChanged();
        }

        private void chkBookmarkEdit_Unchecked(object sender, RoutedEventArgs e)
        {
            setFormChanged();
        }

        private void chkBookmarkEdit_Checked(object sender, RoutedEventArgs e)
        {
            setFormChanged();
        }

        private void chkHomeButton_Checked(object sender, RoutedEventArgs e)
        {
            setFormChanged();
        }

        private void chkHomeButton_Unchecked(object sender, RoutedEventArgs e)
        {
            setFormChanged();
        }

        private void chkChromeMenus_Unchecked(object sender, RoutedEventArgs e)
        {
            setFormChanged();
        }

        private void chkChromeMenus_Checked(object sender, RoutedEventArgs e)
        {
            setFormChanged();
        }

        #region Homepages
        private void txtHomePageURL_TextChanged(object sender, TextChangedEventArgs e)
        {
            setFormChanged();
        }

        private void dataGrdHomepageTabs_CellEditEnding(object sender, DataGridCellEditEndingEventArgs e)
        {
            setFormChanged();
        }

        private void dataGrdHomepageTabs_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Deleting rows through the grid does not raise CellEditEnding, so the Delete key
            // itself marks the form changed, even when no row is removed.
            if (Key.Delete == e.Key)
                setFormChanged();
        }

        private void chkEnableHomepages_Checked(object sender, RoutedEventArgs e)
        {
            setFormChanged();
        }

        private void chkEnableHomepages_Unchecked(object sender, RoutedEventArgs e)
        {
            setFormChanged();
        }
        #endregion

        #endregion

        #region Reset
        private void rdioRestartChrome_Unchecked(object sender, RoutedEventArgs e)
        {
            setFormChanged();
        }

        private void rdioRestartChrome_Checked(object sender, RoutedEventArgs e)
        {
            setFormChanged();
        }

        private void rdioReturnHome_Checked(object sender, RoutedEventArgs e)
        {
            setFormChanged();
        }

        private void rdioReturnHome_Unchecked(object sender, RoutedEventArgs e)
        {
            setFormChanged();
        }

        private void chkRestartOnEnable_Unchecked(object sender, RoutedEventArgs e)
        {
            setFormChanged();
        }

        private void chkRestartOnEnable_Checked(object sender, RoutedEventArgs e)
        {
            setFormChanged();
        }

        private void updnChromeResetInterval_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            setFormChanged();
        }


        #endregion

        #region Startup App
        private void chkSaveApp_Checked(object sender, RoutedEventArgs e)
        {
            setFormChanged();
        }

        private void chkSaveApp_Unchecked(object sender, RoutedEventArgs e)
        {
            setFormChanged();
        }
        #endregion

        #region White List
        private void dataGrdWhiteList_CellEditEnding(object sender, DataGridCellEditEndingEventArgs e)
        {
            setFormChanged();

        }

        private void dataGrdWhiteList_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (Key.Delete == e.Key)
                setFormChanged();
        }

        private void chkEnableWhitelist_Checked(object sender, RoutedEventArgs e)
        {
            setFormChanged();
        }

        private void chkEnableWhitelist_Unchecked(object sender, RoutedEventArgs e)
        {
            setFormChanged();
        }

        #endregion

        #region Extensions

        #region List
        private void dataGrdExtensionList_CellEditEnding(object sender, DataGridCellEditEndingEventArgs e)
        {
            setFormChanged();

        }

        private void dataGrdExtensionList_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (Key.Delete == e.Key)
                setFormChanged();
        }
        #endregion
        #endregion

        #region Switches
        private void txtSwitches_TextChanged(object sender, TextChangedEventArgs e)
        {
            setFormChanged();
        }

        private void chkEnableSwitches_Checked(object sender, RoutedEventArgs e)
        {
            setFormChanged();
        }

        private void chkEnableSwitches_Unchecked(object sender, RoutedEventArgs e)
        {
            setFormChanged();
        }
        #endregion
        #endregion

        #region Remote Services
        private void txtRSrvcsDeviceDescript_TextChanged(object sender, TextChangedEventArgs e)
        {
            setFormChanged();
        }

        private void txtRSrvcsCity_TextChanged(object sender, TextChangedEventArgs e)
        {
            setFormChanged();
        }

        private void txtRSrvcsStateCode_TextChanged(object sender, TextChangedEventArgs e)
        {
            setFormChanged();
        }

        private void txtRSrvcsCountry_TextChanged(object sender, TextChangedEventArgs e)
        {
            setFormChanged();
        }

        private void txtRSrvcsPostalCode_TextChanged(object sender, TextChangedEventArgs e)
        {
            setFormChanged();
        }
        private void chkEnableRemtSrvcs_Unchecked(object sender, RoutedEventArgs e)
        {
            setFormChanged();
        }

        private void chkEnableRemtSrvcs_Checked(object sender, RoutedEventArgs e)
        {
            setFormChanged();
        }

        private void chkUseTeamViewer_Checked(object sender, RoutedEventArgs e)
        {
            setFormChanged();
        }

        private void chkUseTeamViewer_Unchecked(object sender, RoutedEventArgs e)
        {
            setFormChanged();
        }
        #endregion

        #region Form Methods
        /// <summary>
        /// Writes every tab's state; callers run validateSettings first. The rename branch at the
        /// end restarts Windows, so it must stay after everything else has been persisted.
        /// </summary>
        private void saveSettings()
        {
            setPBPassword();

            Properties.Settings.Default["ControlKey"] = cmboControlKey.SelectedValue;
            Properties.Settings.Default["FuncKey"] = cmboFuncKey.SelectedValue;
            Properties.Settings.Default["AlnenixIntroClip"] = chkAlnenixIntro.IsChecked;
            Properties.Settings.Default["UseTeamViewer"] = chkUseTeamViewer.IsChecked;

            Properties.Settings.Default["VKeyboard"] = chkEnableVKeyboard.IsChecked;
            Properties.Settings.Default["VKDisabledOnLock"] = chkVKDisableDuringLock.IsChecked;
            Properties.Settings.Default["VKEnableAdvKeyboard"] = chkVKEnableAdvKeyboard.IsChecked;

            Properties.Settings.Default.Save();

            if (chkAlnenixIntro.IsChecked == true)
                restLaunchTaskIntroClip(true);
            else
                restLaunchTaskIntroClip(false);


            saveSystemSettings(); //on System Settings Tab
            // saveStartupAppSettings must run before saveMasterAppRegSettings, which reads
            // StartupAppParms back from the registry to build the launch arguments.
            saveStartupAppSettings();
            saveVirtualKeyboardSettings(); //On System Settings Tab
            saveChromeLockdownSettingsGeneral(); //On Chrome Lockdown Settings Tab
            saveChromeLockdownSettingsLayout();
            saveChromeLockdownSettingsLayoutHomepage();
            saveChromeLockdownSettingsReset();
            saveChromeLockdownSettingsWhitelist();
            saveChromeLockdownSettingsExtensions();
            saveChromeLockdownSettingsSwitches();
            saveRemoteManagementServices(); //General tab
            saveMasterAppRegSettings(); //the settings for the masterapp to launch
            setTeamViewerRemoteManagement();

            // Extensions and apps are applied to Chrome only after
            // saveChromeLockdownSettingsExtensions above has rebuilt the Extensions key.
            if (_isChromeExtensionsChanged)
                setChromeExtensionsAndStartupApp();

            // _systemName still holds the name read at startup. It is not updated after a rename
            // because setSystemName ends in a restart.
            if (_systemName != txtSystemName.Text)
                setSystemName();
        }

        /// <summary>
        /// Launch tasks tied to the old machine name are removed before the rename and recreated
        /// afterwards under the new name. The intro clip and agent tasks are dropped and recreated
        /// around the rename as well, and Windows is then restarted so the name takes effect.
        /// </summary>
        private void setSystemName()
        {   
            string tn = "Alnenix_SL_LaunchTask-";
            string user = General.GetLoggedInUserName();

            //disable the intro video

            if (chkAlnenixIntro.IsChecked == true)
                restLaunchTaskIntroClip(false);

            if (chkEnableRemtSrvcs.IsChecked == true)
                restLaunchTaskSLAgent(false);

            if (_IsSecureLockdownEnabled)
            {
                // The task name replaces the backslash of the logged-in user name with a dash. For
                // example, user PC1\kiosk gives tn followed by "PC1-kiosk".
                string taskName = tn + user.Replace("\\", "-");
                utils.setSLLaunchTask(false, false, taskName, "", "", "");
            }

            utils.setSLLaunchTask(false, false, "Launch Alnenix PlayBox", "", "", "");
            

            //set the new hostname
            saveSystemName();

            //enable the intro video
            if (chkAlnenixIntro.IsChecked == true)
                restLaunchTaskIntroClip(true);

            //enable the slagent
            if (chkEnableRemtSrvcs.IsChecked == true)
                restLaunchTaskSLAgent(true);

            if (_IsSecureLockdownEnabled)
            {

                // The new task name swaps the machine part for the new system name. For user
                // PC1\kiosk and new name PC2, pos is 3, taskNameVal is "\kiosk", and the result is
                // tn followed by "PC2-kiosk".
                int pos = user.IndexOf("\\");
                string taskNameVal = user.Substring(pos, user.Length - pos);
                string newTaskName = tn + txtSystemName.Text + taskNameVal.Replace("\\", "-");
                utils.setSLLaunchTask(true, false, newTaskName, "Launches Secure Lockdown upon login when enabled.", "AlnenixSecureLockdownV2.exe", System.IO.Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location));
            }

            utils.setSLLaunchTask(true, false, "Launch Alnenix PlayBox", "Launches the Alnenix PlayBox configuration utility.", "PlayBoxConfigurationUtility", System.IO.Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location));

            // With only an OK button the result is always OK, so the restart path always runs.
            MessageBoxResult r = MessageBox.Show("System Name has change. The system will now restart for the changes to be applied.", "Alnenix PlayBox", MessageBoxButton.OK, MessageBoxImage.Question);
            switch (r)
            {
                case MessageBoxResult.OK:
                    {
                        General.ShutdownWindows("2");
                        System.Threading.Thread.Sleep(2000);
                        Forms.Application.Exit();
                        break;
                    }
                case MessageBoxResult.No:
                    {

                        break;
                    }
            }
        }

        private void setChromeExtensionsAndStartupApp()
        {
            ChromeFuncs chromeFunc = new ChromeFuncs();

            startChrome();
            
            chromeFunc.SetChromeExtensionsAndApps();
            restoreStartupAppList();
            restoreInstalledExtList();
        }

        private void startChrome()
        {
            if (!General.isProcessRunning("chrome.exe"))
            {
                string chromePath = ChromeFuncs.GetChromeInfo("exePath");
                if (chromePath != "not installed")
                {
                    Process p = new Process
                    {
                        StartInfo = new ProcessStartInfo
                        {
                            FileName = chromePath,
                            WorkingDirectory = Path.GetDirectoryName(chromePath)
                        }
                    };
                    p.Start();
                    System.Threading.Thread.Sleep(2000);
                }
            }
        }


        /// <summary>
        /// Brings the remote-support service's start mode and running state in line with its
        /// checkbox. Nothing happens when the executable or the service is missing.
        /// </summary>
        private void setTeamViewerRemoteManagement()
        {
            string path = Path.Combine(getProgramFilesPath(), @"TeamViewer\TeamViewer.exe");

            if (File.Exists(path))
            {
                ServiceController sc = new ServiceController("TeamViewer");
                try
                {
                    // Reading DisplayName makes ServiceController look the service up, and it
                    // throws when the service does not exist, so this serves as the existence
                    // check.
                    string name = sc.DisplayName;
                }
                catch
                {
                    //not found, so don't do anything
                    return;
                }

                if (chkUseTeamViewer.IsChecked == true && sc.Status == ServiceControllerStatus.Stopped)
                {
                    
                    try
                    {
                        General.ChangeServiceStartMode(sc, ServiceStartMode.Automatic);
                    }
                    catch (Exception ex)
                    {
                        // This exact message from General.ChangeServiceStartMode is reported as a
                        // permission problem; any other message is shown as is.
                        if (ex.Message == "Open Service Manager Error")
                            MessageBox.Show("Cannot modify TeamViewer startup mode due to access permissions.", "Alnenix PlayBox", MessageBoxButton.OK, MessageBoxImage.Error);
                        else
                            MessageBox.Show("Cannot modify TeamViewer startup mode. Error: " + ex.Message, "Alnenix PlayBox", MessageBoxButton.OK, MessageBoxImage.Error);
                        return;
                    }

                    if (sc.Status == ServiceControllerStatus.Stopped)
                        sc.Start();

                    if (!General.isProcessRunning("teamviewer.exe"))
                    {
                        startTeamViewer(true);
                    }
                }

                if (chkUseTeamViewer.IsChecked == false && sc.Status == ServiceControllerStatus.Running)
                {


                    try
                    {
                        General.ChangeServiceStartMode(sc, ServiceStartMode.Manual);
                    }
                    catch (Exception ex)
                    {
                        if (ex.Message == "Open Service Manager Error")
                            MessageBox.Show("Cannot modify TeamViewer startup mode due to access permissions.", "Alnenix PlayBox", MessageBoxButton.OK, MessageBoxImage.Error);
                        else
                            MessageBox.Show("Cannot modify TeamViewer startup mode. Error: " + ex.Message, "Alnenix PlayBox", MessageBoxButton.OK, MessageBoxImage.Error);
                        return;
                    }

                    if (sc.Status == ServiceControllerStatus.Running)
                        sc.Stop();

                    startTeamViewer(false);
                }
            }
        }

        /// <summary>
        /// Because restoreSettings loads the stored hash into the password box, an untouched box
        /// equals the stored value and is written back unchanged rather than hashed a second time.
        /// An empty box stores an empty string.
        /// </summary>
        private void setPBPassword()
        {
            RegistryKey rk = Registry.CurrentUser.CreateSubKey(@"Software\Alnenix\" + _AppName + "\\PlayBoxOpts");
            string password = passBoxPassword.Password;
            if (password != string.Empty && (password != (string)rk.GetValue("Password") || !General.IsPasswordHash(password))) //restoreSettings shows the saved value; hash a new or plain text password
                password = General.HashPassword(password);
            rk.SetValue("Password", password, RegistryValueKind.String);
            rk.Close();
        }

        private void saveSystemName()
        {
            if (_systemName != txtSystemName.Text)
                General.SetMachineName(txtSystemName.Text);
        }
        private void saveSystemSettings()
        {
            RegistryKey rk = Registry.CurrentUser.CreateSubKey(@"Software\Alnenix\" + _AppName);

            if (chkRestartAt.IsChecked == true)
                rk.SetValue("EnableRestartTime", 1, RegistryValueKind.DWord);
            else
                rk.SetValue("EnableRestartTime", 0, RegistryValueKind.DWord);

            rk.SetValue("RestartTime", tpRestartAt.Value, RegistryValueKind.String);

            if (chkRestartAfter.IsChecked == true)
                rk.SetValue("EnableRestartInterval", 1, RegistryValueKind.DWord);
            else
                rk.SetValue("EnableRestartInterval", 0, RegistryValueKind.DWord);


            rk.SetValue("RestartInterval", updnRestartAfter.Value, RegistryValueKind.DWord);
            rk.Close();


            RegistryKey rk2 = Registry.CurrentUser.CreateSubKey(@"Software\Alnenix\" + _AppName + @"\PlayBoxOpts");
            if (chkRestartOnEnable.IsChecked == true)
                rk2.SetValue("RestartOnEnable", 1, RegistryValueKind.DWord);
            else
                rk2.SetValue("RestartOnEnable", 0, RegistryValueKind.DWord);
            rk2.Close();
        }

        private void saveStartupAppSettings()
        {

            string[,] arrStartupAppInfo = getStartupAppInfo();
            RegistryKey rk = Registry.CurrentUser.CreateSubKey(@"Software\Alnenix\" + _AppName + "\\ChromeLockdownOpts");
            // A null first cell means no startup app is chosen, so the stored values are removed.
            // DeleteValue with false does not throw when a value is already absent.
            if (arrStartupAppInfo[0, 0] == null)
            {
                rk.DeleteValue("StartupAppParms", false);
                rk.DeleteValue("StartupAppID", false);
                rk.DeleteValue("StartupAppUpdateURL", false);
                rk.DeleteValue("StartupAppSave", false);
            }
            else
            {
                rk.SetValue("StartupAppParms", arrStartupAppInfo[0, 0], RegistryValueKind.String);
                rk.SetValue("StartupAppID", arrStartupAppInfo[0, 1], RegistryValueKind.String);
                rk.SetValue("StartupAppUpdateURL", arrStartupAppInfo[0, 2], RegistryValueKind.String);
                rk.SetValue("StartupAppSave", chkSaveApp.IsChecked == true ? 1 : 0, RegistryValueKind.DWord);
            }
            rk.Close();
        }

        private void saveChromeLockdownSettingsGeneral()
        {
            RegistryKey rk = Registry.CurrentUser.CreateSubKey(@"Software\Alnenix\" + _AppName + "\\ChromeLockdownOpts");
            // The registry keeps negative flags ("No..."), while the checkboxes show the allowed
            // state, so most values are the inverse of IsChecked; restoreSettings flips them back
            // with oppositeBoolVal. SafeBrowsing, IncognitoMode and DeleteCache are the exceptions
            // and are stored as positive flags.
            rk.SetValue("NoOpenDialog", chkOpenDialog.IsChecked == false ? 1 : 0, RegistryValueKind.DWord);
            rk.SetValue("NoPrinting", chkPrinting.IsChecked == false ? 1 : 0, RegistryValueKind.DWord);
            rk.SetValue("NoAddressBarSearch", chkOmniboxSearch.IsChecked == false ? 1 : 0, RegistryValueKind.DWord);
            rk.SetValue("NoRightClick", chkRightClick.IsChecked == false ? 1 : 0, RegistryValueKind.DWord);
            rk.SetValue("NoAutoFill", chkAutoFill.IsChecked == false ? 1 : 0, RegistryValueKind.DWord);
            rk.SetValue("NoChromeLogin", chkChromeLogin.IsChecked == false ? 1 : 0, RegistryValueKind.DWord);
            rk.SetValue("NoWebStore", chkWebStore.IsChecked == false ? 1 : 0, RegistryValueKind.DWord);
            rk.SetValue("NoExtensions", chkExtensions.IsChecked == false ? 1 : 0, RegistryValueKind.DWord);
            rk.SetValue("SafeBrowsing", chkSafeBrowsing.IsChecked == true ? 1 : 0, RegistryValueKind.DWord);
            rk.SetValue("NoSavePasswords", chkSavedPasswords.IsChecked == false ? 1 : 0, RegistryValueKind.DWord);
            rk.SetValue("NoChromeUpdates", chkAllowUpdates.IsChecked == false ? 1 : 0, RegistryValueKind.DWord);

            // Incognito-only mode forces the allow-incognito box on before NoIncognitoMode is
            // written below, so the stored values always agree.
            if (chkIncognitoMode.IsChecked == true)
            {
                rk.SetValue("IncognitoMode", 1, RegistryValueKind.DWord);
                chkAllowIncognito.IsChecked = true;
            }
            else
                rk.SetValue("IncognitoMode", 0, RegistryValueKind.DWord);

            rk.SetValue("NoIncognitoMode", chkAllowIncognito.IsChecked == false ? 1 : 0, RegistryValueKind.DWord);
            rk.SetValue("NoHistory", chkKeepHistory.IsChecked == false ? 1 : 0, RegistryValueKind.DWord);
            rk.SetValue("DeleteCache", chkDeleteCache.IsChecked == true ? 1 : 0, RegistryValueKind.DWord);
            rk.SetValue("NoDownloads", chkDownloads.IsChecked == false ? 1 : 0, RegistryValueKind.DWord);
            rk.Close();
            
        }

        private void saveChromeLockdownSettingsLayout()
        {
            RegistryKey rk = Registry.CurrentUser.CreateSubKey(@"Software\Alnenix\" + _AppName + "\\ChromeLockdownOpts");
            RegistryKey rk2 = Registry.CurrentUser.CreateSubKey(@"Software\Alnenix\" + _AppName);
            rk.SetValue("KioskMode", chkKioskMode.IsChecked == true ? 1 : 0, RegistryValueKind.DWord);
            // MasterAppKeepMaximized goes to the product root key, not ChromeLockdownOpts;
            // restoreSettings reads it from sysGenReg to match.
            rk2.SetValue("MasterAppKeepMaximized", chkKeepMaximized.IsChecked == true ? 1 : 0, RegistryValueKind.DWord);
            rk.SetValue("NoFullscreen", chkFullscreen.IsChecked == false ? 1 : 0, RegistryValueKind.DWord);
            rk.SetValue("NoBookmarkBar", chkBoormarkBar.IsChecked == false ? 1 : 0, RegistryValueKind.DWord);
            rk.SetValue("NoEditBookmark", chkBookmarkEdit.IsChecked == false ? 1 : 0, RegistryValueKind.DWord);
            rk.SetValue("NoHomeButton", chkHomeButton.IsChecked == false ? 1 : 0, RegistryValueKind.DWord);
            rk.SetValue("NoCustomize", chkChromeMenus.IsChecked == false ? 1 : 0, RegistryValueKind.DWord);

            //homepages are saved separately
            rk.Close();
            rk2.Close();
        }

        private void saveChromeLockdownSettingsLayoutHomepage()
        {
            // The HomepageURLs key is deleted and rebuilt rather than updated, so a list that
            // shrank from 5 to 3 URLs does not leave stale values "4" and "5" behind.
            String rsName = @"Software\Alnenix\" + _AppName + "\\ChromeLockdownOpts\\HomepageURLs";
            if (General.IsHKCURegkeyExist(rsName))
                Registry.CurrentUser.DeleteSubKeyTree(rsName);

            RegistryKey rk = Registry.CurrentUser.CreateSubKey(rsName);

            rk.SetValue("MainHomepageURL", txtHomePageURL.Text, RegistryValueKind.String);
            
            
            // cleanHomepageURLs replaces _homapageURLs with only the non-empty URLs that pass
            // ValidateURL, so the count written below can be lower than the number of grid rows.
            cleanHomepageURLs();

            int homepageCount = _homapageURLs.Count();
            if (homepageCount > 0)
            {
                // URLCount and the numbered values are written only when at least one URL
                // survives; with an empty list the key holds just MainHomepageURL.
                rk.SetValue("URLCount", homepageCount, RegistryValueKind.DWord);

                for (int i = 0; i < homepageCount; i++)
                {

                    KBControls homepageinfo = _homapageURLs[i];
                    rk.SetValue((i + 1).ToString(), homepageinfo.HomePageURL.ToString());
                }
            }
            rk.Close();

            RegistryKey rk2 = Registry.CurrentUser.CreateSubKey(@"Software\Alnenix\" + _AppName + "\\ChromeLockdownOpts");
            if (chkEnableHomepages.IsChecked == true)
                rk2.SetValue("EnableHomepageURLs", 1, RegistryValueKind.DWord);
            else
                rk2.SetValue("EnableHomepageURLs", 0, RegistryValueKind.DWord);
            rk2.Close();
        }

        private void saveChromeLockdownSettingsReset()
        {
            RegistryKey rk = Registry.CurrentUser.CreateSubKey(@"Software\Alnenix\" + _AppName + "\\ChromeLockdownOpts");
            rk.SetValue("ResetDelay", updnChromeResetInterval.Value, RegistryValueKind.DWord);

            if (rdioRestartChrome.IsChecked == true)
                rk.SetValue("RestartChrome", 1, RegistryValueKind.DWord);
            else
                rk.SetValue("RestartChrome", 0, RegistryValueKind.DWord);

            if (rdioReturnHome.IsChecked == true)
                rk.SetValue("ReturnHome", 1, RegistryValueKind.DWord);
            else
                rk.SetValue("ReturnHome", 0, RegistryValueKind.DWord);

            rk.Close();
        }
        
        private void saveChromeLockdownSettingsWhitelist()
        {
            //only valid, non-empty URLs are kept
            cleanWhitelist();

            int whitelistCount = _whitelist.Count();
            string url = @"Software\Alnenix\" + _AppName + "\\ChromeLockdownOpts\\AllowedURLs";

            //delete the entire key and it will be rebuilt
            if (General.IsHKCURegkeyExist(url))
                Registry.CurrentUser.DeleteSubKeyTree(url);

            // When no URL survives cleaning, the AllowedURLs key is not recreated at all;
            // EnableAllowedSites is still written below either way.
            if (whitelistCount > 0)
            {
                RegistryKey rk = Registry.CurrentUser.CreateSubKey(url);
                rk.SetValue("URLCount", whitelistCount, RegistryValueKind.DWord);

                for (int i = 0; i < whitelistCount; i++)
                {

                    KBControls whiteListURLs = _whitelist[i];
                    rk.SetValue((i + 1).ToString(), whiteListURLs.WhiteListURL.ToString());
                }
                rk.Close();
            }

            RegistryKey rk2 = Registry.CurrentUser.CreateSubKey(@"Software\Alnenix\" + _AppName + "\\ChromeLockdownOpts");
            if (chkEnableWhitelist.IsChecked == true)
                rk2.SetValue("EnableAllowedSites", 1, RegistryValueKind.DWord);
            else
                rk2.SetValue("EnableAllowedSites", 0, RegistryValueKind.DWord);
            rk2.Close();
        }

        private void saveChromeLockdownSettingsExtensions()
        {
            int extListCount = _chromeExtensions.Count();
            int extListCount2 = _chromeExtensionsInstalled.Count();
            int extCount = 0;
            string url = @"Software\Alnenix\" + _AppName + "\\ChromeLockdownOpts\\Extensions";

            ChromeFuncs cf = new ChromeFuncs();

            //delete the entire key and it will be rebuilt
            if (General.IsHKCURegkeyExist(url))
                Registry.CurrentUser.DeleteSubKeyTree(url);

            // The key was dropped just above so values from a longer earlier list cannot survive.
            // It is recreated even when every list is empty, so ExtCount 0 is still written.
            RegistryKey rk = Registry.CurrentUser.CreateSubKey(url);

            if (extListCount > 0 || extListCount2 > 0)
            {

                if (extListCount > 0)
                {
                    //loop through datagrid to show items - originally loaded from the registry
                    for (int i = 0; i < extListCount; i++)
                    {
                        ChromeExtensions extList = _chromeExtensions[i];
                        // Each custom extension becomes a numbered value "name;id;url", numbered
                        // from 1 in grid order. For example, a second row with name Reader, id abc
                        // and update URL u is written as value "2" = "Reader;abc;u".
                        rk.SetValue((i + 1).ToString(), extList.ChromeExtensionName + ";" + extList.ChromeExtensionAppID.ToString() + ";" + extList.ChromeExtensionAppURL.ToString(), RegistryValueKind.String);

                        extCount += 1;
                    }
                }


                if (extListCount2 > 0)
                {
                    // Installed entries continue the numbering after the custom rows, and
                    // extListCount serves as the running count of slots already used. With 2
                    // custom rows, the first saved installed extension goes to "3" as
                    // "<INSTALLED>;id;url". An unsaved one that is still in the Chrome policy list
                    // then goes to "4" as "<IGNORE>;id;url".
                    for (int i = 0; i < extListCount2; i++)
                    {
                        ChromeFuncs.ChromeAppListInfo installedExtList = _chromeExtensionsInstalled[i];

                        if (_chromeExtensionsInstalled[i].Saved_app)
                        {
                            rk.SetValue((extListCount + 1).ToString(), "<INSTALLED>;" + installedExtList.ExtID.ToString() + ";" + installedExtList.Update_url.ToString(), RegistryValueKind.String);
                            extListCount += 1;
                            extCount += 1;
                        }

                        if (!_chromeExtensionsInstalled[i].Saved_app && cf.IsExtensionExistInChromePoliciesList(installedExtList.ExtID.ToString()))
                        {
                            rk.SetValue((extListCount + 1).ToString(), "<IGNORE>;" + installedExtList.ExtID.ToString() + ";" + installedExtList.Update_url.ToString(), RegistryValueKind.String);
                            extListCount += 1;
                            extCount += 1;
                        }
                    }
                }

            }

            ////save any Chrome apps/extension that should be kept dispite not being installed!
            List<ChromeFuncs.PolEntry> prePolicyApps = ChromeFuncs.GetAppsDefaultList();

            // Default apps found in the Chrome policy list are appended the same way, so value
            // names stay contiguous and no earlier entry is overwritten.
            for (int i = 0; i < prePolicyApps.Count(); i++)
            {
                if (cf.IsExtensionExistInChromePoliciesList(prePolicyApps[i].Extension))
                {
                    rk.SetValue((extListCount + 1).ToString(), "<IGNORE>;" + prePolicyApps[i].Extension + ";" + prePolicyApps[i].URL, RegistryValueKind.String);
                    extListCount += 1;
                    extCount += 1;
                }
            }

            int extBuiltInCount = _extBuiltIn.Count();
            if (extBuiltInCount > 0) //save built-in extensions to show in the list above (which will not show chrome app of same url)
            {
                int i2 = 0;
                for (int i = 0; i < extBuiltInCount; i++)
                {
                    ChromeExtensionsBuiltIn extBuiltInInfo = _extBuiltIn[i];
                    if (extBuiltInInfo.InstallExtension)
                    {
                        // Built-in entries are numbered from extListCount + 1 upward, counting
                        // only ticked ones through i2, and extListCount itself is not advanced
                        // here. With extListCount at 4 and built-ins 1 and 3 ticked, they land in
                        // "5" and "6".
                        rk.SetValue((extListCount + (i2 + 1)).ToString(), "<BUILT-IN>;" + extBuiltInInfo.ExtensionID.ToString() + ";" + extBuiltInInfo.ExtensionURL.ToString(), RegistryValueKind.String);
                        i2++;
                        extCount += 1;
                    }
                }
            }

            // ExtCount equals the number of numbered values written, because every write above
            // also increments extCount; readers can walk "1" to ExtCount.
            rk.SetValue("ExtCount", extCount, RegistryValueKind.DWord);
            rk.Close();
        }

        private void saveChromeLockdownSettingsSwitches()
        {
            RegistryKey rk = Registry.CurrentUser.CreateSubKey(@"Software\Alnenix\" + _AppName + "\\ChromeLockdownOpts");
            rk.SetValue("ChromeSwitches", txtSwitches.Text, RegistryValueKind.String);
            rk.SetValue("EnableSwitches", chkEnableSwitches.IsChecked == true ? 1 : 0, RegistryValueKind.DWord);
            rk.Close();
        }
        private void saveRemoteManagementServices()
        {
            // The location details are stored under HKEY_LOCAL_MACHINE, while SLAgentEnabled goes
            // to the current user's key; restoreSettings reads each value from the same hive.
            RegistryKey rk = Registry.LocalMachine.CreateSubKey(@"Software\Alnenix\" + _AppName + "\\RemoteSvcInfo");
            RegistryKey rk2 = Registry.CurrentUser.CreateSubKey(@"Software\Alnenix\" + _AppName);

            rk.SetValue("DeviceDescription", txtRSrvcsDeviceDescript.Text, RegistryValueKind.String);
            rk.SetValue("City", txtRSrvcsCity.Text, RegistryValueKind.String);
            rk.SetValue("Country", txtRSrvcsCountry.Text, RegistryValueKind.String);
            rk.SetValue("PostalCode", txtRSrvcsPostalCode.Text, RegistryValueKind.String);
            rk.SetValue("StateCode", txtRSrvcsStateCode.Text, RegistryValueKind.String);
            rk2.SetValue("SLAgentEnabled", chkEnableRemtSrvcs.IsChecked == true ? 1 : 0, RegistryValueKind.DWord);
            rk.Close();
            rk2.Close();
        }

        private void saveMasterAppRegSettings()
        {
            //Bypass some regsettings and set the variables of values in registry to give to the MasterApp to use when it starts
            string args = string.Empty;

            RegistryKey rk = Registry.CurrentUser.CreateSubKey(@"Software\Alnenix\" + _AppName);

            string exePath = ChromeFuncs.GetChromeInfo("exepath");

            // Starts from the stored startup-app arguments and appends switches. With an app saved
            // and Keep maximized and Kiosk ticked, the result is " --profile-directory=Default
            // --app-id=abc --start-maximized  --kiosk ".
            args = General.GetRegVal<string>(@"Software\Alnenix\" + _AppName + "\\ChromeLockdownOpts", "StartupAppParms");

            if (chkKeepMaximized.IsChecked == true)
                args = args + " --start-maximized ";

            if (chkIncognitoMode.IsChecked == true)
                args = args + " --incognito ";

            if (chkKioskMode.IsChecked == true)
                args = args + " --kiosk ";

            // Custom switches are appended last and as typed, so they can repeat or follow any of
            // the switches added above.
            if (chkEnableSwitches.IsChecked == true)
                args = args + " " + txtSwitches.Text;

            rk.SetValue("MasterAppPath", exePath, RegistryValueKind.String);
            rk.SetValue("MasterAppArguments", args, RegistryValueKind.String);
            rk.SetValue("MasterWorkingDir", System.IO.Path.GetDirectoryName(exePath), RegistryValueKind.String);

            rk.Close();
        }

        private void restoreStartupAppList()
        {
            // The saved StartupAppID is marked on the matching row, and the grid gets a copy
            // sorted so the marked row comes first; _appStartupList keeps the original order.
            _appStartupList = new ObservableCollection<ChromeFuncs.ChromeAppListInfo>(ChromeFuncs.GetChromeAppListInfo());
            if (_appStartupList.Count == 0)
            {
                dataGrdStartupApps.ItemsSource = _appStartupList;
            }
            else
            {
                string previousStartupAppID = General.GetRegVal<string>(@"Software\Alnenix\" + _AppName + "\\ChromeLockdownOpts", "StartupAppID");

                if (previousStartupAppID != string.Empty)
                {
                    //specify the startup app
                    for (int i = 0; i < _appStartupList.Count; i++)
                    {
                        if (_appStartupList[i].ExtID == previousStartupAppID)
                        {
                            _appStartupList[i].Saved_app = true;
                            break;
                        }
                    }
                }
                
                //move saved one to top (true=desc)
                try
                {
                    dataGrdStartupApps.ItemsSource = _appStartupList.OrderByDescending(o => o.Saved_app).ToList();
                }
                catch (Exception ex)
                {
                    EventLog log = new EventLog("Application");
                    log.Source = "Alnenix PlayBox";
                    log.WriteEntry("Could not load Startup App list with error: " + ex.Message, EventLogEntryType.Information, 3010);
                }

                // With an app already stored, the test button is enabled.
                if(previousStartupAppID != string.Empty)
                    setChromeTabs("disable");
            }
        }

        private void restoreInstalledExtList()
        {
            _chromeExtensionsInstalled = new ObservableCollection<ChromeFuncs.ChromeAppListInfo>(ChromeFuncs.GetChromeAppListInfo(true));
            if (_chromeExtensionsInstalled.Count == 0)
            {
                dataGrdExtInstalled.ItemsSource = _chromeExtensionsInstalled;
            }
            else
            {
                // An installed extension is marked saved when its id appears in the registry list.
                List<ChromeFuncs.PolEntry> savedExts = ChromeFuncs.GetChromeExtensionsListFromRegistry(false, true, false, false);
                
                //specify the installed extension
                for (int i = 0; i < _chromeExtensionsInstalled.Count; i++)
                {
                    for (int i2 = 0; i2 < savedExts.Count; i2++)
                    {
                        if (_chromeExtensionsInstalled[i].ExtID == savedExts[i2].Extension)
                            _chromeExtensionsInstalled[i].Saved_app = true;
                    }
                }

                //move saved one to top (true=desc)
                try
                {
                    dataGrdExtInstalled.ItemsSource = _chromeExtensionsInstalled.OrderByDescending(o => o.Saved_app).ToList();
                }
                catch (Exception ex)
                {
                    EventLog log = new EventLog("Application");
                    log.Source = "Alnenix PlayBox";
                    log.WriteEntry("Could not load Installed Extentions list with error: " + ex.Message, EventLogEntryType.Information, 3011);
                }
            }
        }

        private void restoreSettings()
        {
            cmboControlKey.SelectedValue = Properties.Settings.Default["ControlKey"];
            cmboFuncKey.SelectedValue = Properties.Settings.Default["FuncKey"];
            chkAlnenixIntro.IsChecked = (bool)Properties.Settings.Default["AlnenixIntroClip"];
            chkUseTeamViewer.IsChecked = (bool)Properties.Settings.Default["UseTeamViewer"];

            chkEnableVKeyboard.IsChecked = (bool)Properties.Settings.Default["VKeyboard"];
            chkVKDisableDuringLock.IsChecked = (bool)Properties.Settings.Default["VKDisabledOnLock"];
            chkVKEnableAdvKeyboard.IsChecked = (bool)Properties.Settings.Default["VKEnableAdvKeyboard"];

            string sysGenReg = @"Software\Alnenix\" + _AppName;
            string chromeGenReg = @"Software\Alnenix\" + _AppName + "\\ChromeLockdownOpts";
            string mainHomepageReg = @"Software\Alnenix\" + _AppName + "\\ChromeLockdownOpts\\HomepageURLs";
            string remoteSvcInfo = @"Software\Alnenix\" + _AppName + "\\RemoteSvcInfo";
            string playboxReg = @"Software\Alnenix\" + _AppName + "\\PlayBoxOpts";

            // Any failure while loading, such as a RestartTime string that DateTime.Parse cannot
            // read, shows a message and ends the process with exit code 1.
            try
            {
                chkRestartAt.IsChecked = General.GetRegVal<bool>(sysGenReg, "EnableRestartTime");
                string restTime = General.GetRegVal<string>(sysGenReg, "RestartTime");
                tpRestartAt.Value = DateTime.Parse(restTime);
                chkRestartAfter.IsChecked = General.GetRegVal<bool>(sysGenReg, "EnableRestartInterval");
                int restInterval = General.GetRegVal<int>(sysGenReg, "RestartInterval");
                // A stored interval of 0 is shown as 5 minutes.
                updnRestartAfter.Value = restInterval == 0 ? 5 : restInterval;
                chkRestartOnEnable.IsChecked = General.GetRegVal<bool>(playboxReg, "RestartOnEnable");

                txtSystemName.Text = General.GetMachineName();

                string rsName = @"Software\Alnenix\" + _AppName + "\\PlayBoxOpts";
                string passVal = General.GetRegVal<string>(rsName, "Password");
                // The stored value, a hash once saved, goes into both boxes, so comparePasswords
                // passes and setPBPassword can tell an untouched box from a new entry.
                passBoxPassword.Password = passVal;
                passBoxPasswordConfirm.Password = passVal;

                chkOpenDialog.IsChecked = oppositeBoolVal(General.GetRegVal<bool>(chromeGenReg, "NoOpenDialog"));
                chkPrinting.IsChecked = oppositeBoolVal(General.GetRegVal<bool>(chromeGenReg, "NoPrinting"));
                chkOmniboxSearch.IsChecked = oppositeBoolVal(General.GetRegVal<bool>(chromeGenReg, "NoAddressBarSearch"));
                chkRightClick.IsChecked = oppositeBoolVal(General.GetRegVal<bool>(chromeGenReg, "NoRightClick"));
                chkAutoFill.IsChecked = oppositeBoolVal(General.GetRegVal<bool>(chromeGenReg, "NoAutoFill"));
                chkChromeLogin.IsChecked = oppositeBoolVal(General.GetRegVal<bool>(chromeGenReg, "NoChromeLogin"));
                chkWebStore.IsChecked = oppositeBoolVal(General.GetRegVal<bool>(chromeGenReg, "NoWebStore"));
                chkExtensions.IsChecked = oppositeBoolVal(General.GetRegVal<bool>(chromeGenReg, "NoExtensions"));
                chkSafeBrowsing.IsChecked = General.GetRegVal<bool>(chromeGenReg, "SafeBrowsing");
                chkSavedPasswords.IsChecked = oppositeBoolVal(General.GetRegVal<bool>(chromeGenReg, "NoSavePasswords"));
                chkIncognitoMode.IsChecked = General.GetRegVal<bool>(chromeGenReg, "IncognitoMode");
                chkAllowIncognito.IsChecked = oppositeBoolVal(General.GetRegVal<bool>(chromeGenReg, "NoIncognitoMode"));
                chkKeepHistory.IsChecked = oppositeBoolVal(General.GetRegVal<bool>(chromeGenReg, "NoHistory"));
                chkDeleteCache.IsChecked = General.GetRegVal<bool>(chromeGenReg, "DeleteCache");
                chkAllowUpdates.IsChecked = oppositeBoolVal(General.GetRegVal<bool>(chromeGenReg, "NoChromeUpdates"));
                chkDownloads.IsChecked = oppositeBoolVal(General.GetRegVal<bool>(chromeGenReg, "NoDownloads"));

                chkKioskMode.IsChecked = General.GetRegVal<bool>(chromeGenReg, "KioskMode");
                chkKeepMaximized.IsChecked = General.GetRegVal<bool>(sysGenReg, "MasterAppKeepMaximized");
                chkFullscreen.IsChecked = oppositeBoolVal(General.GetRegVal<bool>(chromeGenReg, "NoFullscreen"));
                chkBoormarkBar.IsChecked = oppositeBoolVal(General.GetRegVal<bool>(chromeGenReg, "NoBookmarkBar"));
                chkBookmarkEdit.IsChecked = oppositeBoolVal(General.GetRegVal<bool>(chromeGenReg, "NoEditBookmark"));
                chkHomeButton.IsChecked = oppositeBoolVal(General.GetRegVal<bool>(chromeGenReg, "NoHomeButton"));
                chkChromeMenus.IsChecked = oppositeBoolVal(General.GetRegVal<bool>(chromeGenReg, "NoCustomize"));

                updnChromeResetInterval.Value = (General.GetRegVal<int>(chromeGenReg, "ResetDelay"));
                rdioRestartChrome.IsChecked = General.GetRegVal<bool>(chromeGenReg, "RestartChrome");
                rdioReturnHome.IsChecked = General.GetRegVal<bool>(chromeGenReg, "ReturnHome");


                // The main homepage box gets its own KBControls instance as DataContext, separate
                // from the window-wide kbcontrols.
                txtHomePageURL.DataContext = new KBControls
                {
                    MainHomepageURL = General.GetRegVal<string>(mainHomepageReg, "MainHomepageURL"),
                };
                loadHomepageURLs();
                dataGrdHomepageTabs.ItemsSource = _homapageURLs;
                chkEnableHomepages.IsChecked = General.GetRegVal<bool>(chromeGenReg, "EnableHomepageURLs");


                restoreWhitelist();
                chkEnableWhitelist.IsChecked = General.GetRegVal<bool>(chromeGenReg, "EnableAllowedSites");

                restoreStartupAppList();
                chkSaveApp.IsChecked = General.GetRegVal<bool>(chromeGenReg, "StartupAppSave");

                restoreInstalledExtList();
                restoreCustomExtensions();

                txtSwitches.Text = (General.GetRegVal<string>(chromeGenReg, "ChromeSwitches"));
                chkEnableSwitches.IsChecked = General.GetRegVal<bool>(chromeGenReg, "EnableSwitches");

                txtRSrvcsDeviceDescript.Text = General.GetRegVal<string>(remoteSvcInfo, "DeviceDescription", "HKLM");
                
                // An empty stored description defaults to the computer name.
                if(txtRSrvcsDeviceDescript.Text == string.Empty)
                    txtRSrvcsDeviceDescript.Text = General.GetComputerName();

                txtRSrvcsCity.Text = General.GetRegVal<string>(remoteSvcInfo, "City", "HKLM");
                txtRSrvcsCountry.Text = General.GetRegVal<string>(remoteSvcInfo, "Country", "HKLM");
                txtRSrvcsPostalCode.Text = General.GetRegVal<string>(remoteSvcInfo, "PostalCode", "HKLM");
                txtRSrvcsStateCode.Text = General.GetRegVal<string>(remoteSvcInfo, "StateCode", "HKLM");
                chkEnableRemtSrvcs.IsChecked = General.GetRegVal<bool>(sysGenReg, "SLAgentEnabled");

            }
            catch (Exception ex)
            {
                MessageBox.Show("Fatal error. Cannot restore settings with error: " + ex.Message + " Must exit application.", "Alnenix PlayBox", MessageBoxButton.OK, MessageBoxImage.Error);
                Environment.Exit(1);
            }


            // Every IsChecked and Text assignment above fires a change handler that calls
            // setFormChanged. The flags are cleared here so that loading the settings does not
            // count as an edit.
            btnSave.IsEnabled = false;
            FormChanged = false;
        }

        private string[,] getStartupAppInfo()
        {
            // One row of three cells: launch arguments, app id and update URL. All three stay null
            // when no row is marked Saved_app, and callers test that through [0, 0].
            string[,] arrStartupAppInfo = new string[1, 3];

            for (int i = 0; i < _appStartupList.Count; i++)
            {
                if (_appStartupList[i].Saved_app)
                {
                    // Builds the Chrome argument fragment for the chosen app. For example, profile
                    // Default and id abc give " --profile-directory=Default --app-id=abc", and the
                    // leading space lets other arguments be appended directly. Only the first
                    // marked row is used.
                    arrStartupAppInfo[0, 0] = " --profile-directory=" + _appStartupList[i].ProfileName + " --app-id=" + _appStartupList[i].ExtID;
                    arrStartupAppInfo[0, 1] = _appStartupList[i].ExtID;
                    arrStartupAppInfo[0, 2] = _appStartupList[i].Update_url;
                    break;
                }
            }
            return arrStartupAppInfo;
        }
        #endregion


        #region User Functions
        
        /// <summary>
        /// "disable" turns the group off; any other value turns it on.
        /// </summary>
        private void setLayoutNormalMode(string enableOrDisable)
        {
            if (enableOrDisable == "disable")
            {
                grpLayoutNormalMode.IsEnabled = false;
                chkKeepMaximized.IsEnabled = false;
                chkFullscreen.IsEnabled = false;
                chkBoormarkBar.IsEnabled = false;
                chkBookmarkEdit.IsEnabled = false;
                chkHomeButton.IsEnabled = false;
                chkChromeMenus.IsEnabled = false;
            }
            else
            {
                grpLayoutNormalMode.IsEnabled = true;
                chkKeepMaximized.IsEnabled = true;
                chkFullscreen.IsEnabled = true;
                chkBoormarkBar.IsEnabled = true;
                chkBookmarkEdit.IsEnabled = true;
                chkHomeButton.IsEnabled = true;
                chkChromeMenus.IsEnabled = true;
            }
        }

        private void setCancelButton()
        {
            if (_IsSecureLockdownEnabled)
            {
                btnCancel.Content = "Enable";
            }
        }

        private void setTeamViewerConfigButton()
        {
            if (General.isProcessRunning("teamviewer.exe"))
                btnConfigureTeamViewer.IsEnabled = true;
            else
                btnConfigureTeamViewer.IsEnabled = false;
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            if (FormChanged)
            {
                MessageBoxResult result = MessageBox.Show("Changes have been made. Would you like to save them?", "Alnenix PlayBox", MessageBoxButton.YesNo, MessageBoxImage.Question);
                switch (result)
                {
                    case MessageBoxResult.Yes:
                        {
                            if (!validateSettings())
                                return;
                            
                            saveSettings();

                            break;
                        }
                    // Answering No discards the edits by reloading the stored settings.
                    case MessageBoxResult.No:
                        {
                            restoreSettings();
                            break;
                        }
                }
            }

            // When lockdown is enabled, this button is labelled "Enable" by setCancelButton and
            // turns the lockdown on. Otherwise it just ends the utility.
            if (_IsSecureLockdownEnabled)
            {
                // Warns when incognito-only mode and a startup app are both stored; answering No
                // returns and leaves the lockdown off.
                if (General.GetRegVal<bool>(@"Software\Alnenix\" + _AppName + "\\ChromeLockdownOpts", "IncognitoMode") && General.GetRegVal<string>(@"Software\Alnenix\" + _AppName + "\\ChromeLockdownOpts", "StartupAppParms") != string.Empty)
                {
                    var result2 = MessageBox.Show("You have selected to run a Chrome application. However, you've also enabled the Chrome Lockdown > General > Allow 'Incognito Mode Only' option. This may cause undesireble results. \n\nAre you sure you want to continue?", "Alnenix PlayBox", MessageBoxButton.YesNo, MessageBoxImage.Question);
                    switch (result2)
                    {
                        case MessageBoxResult.Yes:
                            {
                                break;
                            }
                        case MessageBoxResult.No:
                            {
                                return;
                            }
                    }
                }
                
                // The unlock hotkey is armed before anything is locked. If registration fails, the
                // method returns while the form is still visible, so the device is never locked
                // without a way back in.
                if (!registerHookEvent())
                    return;

                bool restartOnEnable = General.GetRegVal<bool>(@"Software\Alnenix\" + _AppName + "\\PlayBoxOpts", "RestartOnEnable");

                ChromeFuncs cf = new ChromeFuncs();
                cf.SetChromeLockdownOnWinHome("enable");

                this.Hide();

                // setSLSettings waits on the lockdown process, so it runs inside the progress
                // dialog rather than on the bare UI thread.
                var result = ProgressDialog.ProgressDialog.Execute(this, "Configuring lockdown settings...", () =>
                {
                    setSLSettings("enable");
                });
                

                if (!restartOnEnable)
                {
                    // The watchdog is stopped before the lockdown process is told to exit;
                    // otherwise its next tick could start the process again in the middle of
                    // shutting down.
                    startSecureLockdown.Stop();
                    result = ProgressDialog.ProgressDialog.Execute(this, "Enabling Chrome lockdown...", () =>
                    {
                        ChromeFuncs.CloseChromeGracefully();

                        // The verb asks the running lockdown process to quit; the loop then checks
                        // once a second until the process is gone.
                        SecureLockdownUtils.SetSLCommandVerb("exit_application");

                        while (General.isProcessRunning("AlnenixSecureLockdownV2.exe"))
                            System.Threading.Thread.Sleep(1000);
                    });

                }

                // The on-screen keyboard service is stopped only when both the keyboard and its
                // disable-during-lock option are ticked. Errors are ignored so that a failed stop
                // does not abort enabling.
                if (chkEnableVKeyboard.IsChecked == true && chkVKDisableDuringLock.IsChecked == true)
                {
                    ServiceController sc = new ServiceController("TabletInputService");
                    if (sc.Status == ServiceControllerStatus.Running)
                    {
                        try
                        {
                            sc.Stop();
                        }
                        catch{ }
                    }
                }

                RegistryKey rk = Registry.CurrentUser.CreateSubKey(@"Software\Alnenix\" + _AppName);
                // MasterAppPause is cleared here; setSLSettings("disable") sets it to 1 when the
                // lock is lifted.
                rk.SetValue("MasterAppPause", 0, RegistryValueKind.DWord);
                rk.Close();

                // Restarting the watchdog is what brings the lockdown process back up under the
                // new enabled state, since each tick starts it when it is not running.
                startSecureLockdown.Start();

                if (!restartOnEnable)
                {
                    // Waits, checking every 500 ms, until Chrome appears, so the progress dialog
                    // covers Chrome's startup; there is no time limit on this loop.
                    result = ProgressDialog.ProgressDialog.Execute(this, "Initializing Chrome...", () =>
                    {
                        while (!General.isProcessRunning("chrome.exe", true))
                            System.Threading.Thread.Sleep(500);
                    });
                }
                else
                {
                    // With RestartOnEnable set, the new state takes effect through a Windows
                    // restart instead of relaunching processes here.
                    General.ShutdownWindows("2");
                }
            }
            else
                //shut down the utility
                Environment.Exit(1000);

            // Only the enable path reaches this line, because Environment.Exit does not return.
            killControlPanel.Stop();
        }

        private void hook_KeyPressed(object sender, HotKeyArgs e)
        {
            // The listener is disposed first so the hotkey cannot fire again while the password
            // prompt is open; a wrong password re-registers it.
            _hkSets.Dispose();

            //verify password first
            string playboxReg = @"Software\Alnenix\" + _AppName + "\\PlayBoxOpts"; //used for pwd and setting if playbox is in "enabled" state
            // An empty stored password skips the prompt. setPBPassword writes an empty string when
            // the password box is blank.
            if (General.GetRegVal<string>(playboxReg, "Password", "HKCU") != string.Empty)
            {
                PasswordPrompt passPrompt = new PasswordPrompt();
                bool? passResult = passPrompt.ShowDialog();
                if (passResult == false)
                {
                    System.Windows.MessageBox.Show("Invalid password.", "Alnenix PlayBox", MessageBoxButton.OK, MessageBoxImage.Warning);
                    //register event again to allow another try
                    registerHookEvent();
                    return;
                }
            }

            bool restartOnEnabled = General.GetRegVal<bool>(playboxReg, "RestartOnEnable");

            //grab settings into form to show after unlock shows form
            restoreSettings();

            // Settings were reloaded just above, before the lock is lifted, so the form shows
            // stored values rather than leftovers from before the lock.
            setSLSettings("disable");

            if (chkEnableVKeyboard.IsChecked == true && chkVKDisableDuringLock.IsChecked == true)
            {
                ServiceController sc = new ServiceController("TabletInputService");
                try
                {
                    sc.Start();
                }
                catch { }
            }

            ChromeFuncs cf = new ChromeFuncs();
            cf.SetChromeLockdownOnWinHome("disable");
            cf.SetChromeLockdownBrief();

            if (!restartOnEnabled)
            {
                // As when enabling, the watchdog is stopped while the lockdown process exits. It
                // is started again in the else branch below, so the process comes back in the
                // disabled state.
                startSecureLockdown.Stop();

                var result = ProgressDialog.ProgressDialog.Execute(this, "Disabling Chrome lockdown...", () =>
                {
                    System.Threading.Thread.Sleep(500);

                    SecureLockdownUtils.SetSLCommandVerb("exit_application");

                    // Chrome is closed only after the lockdown process has gone.
                    while (General.isProcessRunning("AlnenixSecureLockdownV2.exe", true))
                        System.Threading.Thread.Sleep(1000);

                    ChromeFuncs.CloseChromeGracefully();
                });
            }

            if (restartOnEnabled)
            {
                General.ShutdownWindows("2");
            }
            else
            {
                //show form and allow user changes
                startSecureLockdown.Start();
                killControlPanel.Start();
                setPinIcon(true);
                _isFormPinned = true;
                wndMainWindow.Topmost = true;
                this.ShowInTaskbar = true;
                this.Show();
            }
        }

        /// <summary>
        /// Maps the stored FuncKey text to a key; "=", "-" and ";" map to their OEM keys, and any
        /// other text falls back to F9.
        /// </summary>
        private static System.Windows.Forms.Keys getRevealKey()
        {
            switch (PlayBoxConfigurationUtility.Properties.Settings.Default["FuncKey"].ToString())
            {
                case "F2":
                    {
                        return Forms.Keys.F2;
                    }
                case "F3":
                    {
                        return Forms.Keys.F3;
                    }
                case "F4":
                    {
                        return Forms.Keys.F4;
                    }
                case "F5":
                    {
                        return Forms.Keys.F5;
                    }
                case "F6":
                    {
                        return Forms.Keys.F6;
                    }
                case "F7":
                    {
                        return Forms.Keys.F7;
                    }
                case "F8":
                    {
                        return Forms.Keys.F8;
                    }
                case "F9":
                    {
                        return Forms.Keys.F9;
                    }
                case "F10":
                    {
                        return Forms.Keys.F10;
                    }
                case "F11":
                    {
                        return Forms.Keys.F11;
                    }
                case "F12":
                    {
                        return Forms.Keys.F12;
                    }
                case "=":
                    {
                        return Forms.Keys.Oemplus;
                    }
                case "-":
                    {
                        return Forms.Keys.OemMinus;
                    }
                case ";":
                    {
                        return Forms.Keys.OemSemicolon;
                    }
            }
            return Forms.Keys.F9; //should never happen 
        }

        /// <summary>
        /// The hotkey is the Ctrl, Alt or Shift choice plus the reveal key from getRevealKey. The
        /// left and right variants are both listed and registered as exclusive-or, so either side
        /// of the modifier completes the combination. Any other ControlKey value uses the reveal
        /// key alone. The method returns false, after showing a message, when the global hook
        /// cannot be started.
        /// </summary>
        private bool registerHookEvent()
        {
            HotKeySet hkSet;
            switch (PlayBoxConfigurationUtility.Properties.Settings.Default["ControlKey"].ToString())
            {
                case "Ctrl":
                    {
                        hkSet = new HotKeySet(new[] { Forms.Keys.LControlKey, Forms.Keys.RControlKey, getRevealKey() });
                        hkSet.RegisterExclusiveOrKey(new[] { Forms.Keys.LControlKey, Forms.Keys.RControlKey });
                        break;
                    }
                case "Alt":
                    {
                        hkSet = new HotKeySet(new[] { Forms.Keys.LMenu, Forms.Keys.RMenu, getRevealKey() });
                        hkSet.RegisterExclusiveOrKey(new[] { Forms.Keys.LMenu, Forms.Keys.RMenu });
                        break;
                    }
                case "Shift":
                    {
                        hkSet = new HotKeySet(new[] { Forms.Keys.LShiftKey, Forms.Keys.RShiftKey, getRevealKey() });
                        hkSet.RegisterExclusiveOrKey(new[] { Forms.Keys.LShiftKey, Forms.Keys.RShiftKey });
                        break;
                    }
                default:
                    {
                        hkSet = new HotKeySet(new[] { getRevealKey() });
                        break;
                    }
            }
            // hook_KeyPressed is the only handler and disposes this listener as soon as it runs.
            hkSet.OnHotKeysDownOnce += hook_KeyPressed;
            var col = new HotKeySetCollection { hkSet };

            try
            {
                _hkSets = new HotKeySetsListener(col, new MouseKeyboardMonitor.WinApi.GlobalHooker());
                _hkSets.Start();
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message + " Please choose a different 'Utility hotkey' selection. Could not register the currently definded hotkey.", "Alnenix PlayBox", MessageBoxButton.OK, MessageBoxImage.Warning);
                if (_hkSets != null)
                    _hkSets.Dispose();
                return false;
            }

            return true;
        }


        private void startSecureLockdown_Tick(object sender, EventArgs e)
        {
            // The timer is stopped while the check runs, because MessageBox.Show keeps pumping the
            // dispatcher. Without the stop, further ticks every 5 s could stack more error boxes.
            // The timer is restarted at the end, which makes this a watchdog that relaunches the
            // lockdown process whenever it is found not running.
            startSecureLockdown.Stop();

            if (!SecureLockdownUtils.IsRunning())
                if (!SecureLockdownUtils.StartSLUsingTaskScheduler())
                    MessageBox.Show("Initializing the startup application has failed. Please restart the system.", "Alnenix PlayBox",
                        MessageBoxButton.OK, MessageBoxImage.Error); //its should be running on PlayBox.  Tell the user of the issue

            startSecureLockdown.Start();
        }

        private void setSLSettings(string enabledOrDisabled)
        {
            RegistryKey rkUser = Registry.CurrentUser.CreateSubKey(@"Software\Alnenix\" + _AppName);
            RegistryKey rkPB = Registry.CurrentUser.CreateSubKey(@"Software\Alnenix\" + _AppName + @"\PlayBoxOpts");
            RegistryKey rkMach = Registry.LocalMachine.CreateSubKey(@"Software\Alnenix\" + _AppName + @"\ChromeLockdownOpts");

            if (enabledOrDisabled == "enable")
            {
                // When enabling, the verb is sent first. The loop then waits as long as the verb
                // stays set, and the lockdown process clearing it counts as acknowledgement. Only
                // after that are the enabled flags written.
                SecureLockdownUtils.SetSLCommandVerb("playbox_enable_lockdown_brief");

                while (SecureLockdownUtils.GetSLCommandVerb() != string.Empty)
                    System.Threading.Thread.Sleep(1000);

                rkPB.SetValue("IsPlayBoxEnabled", 1, RegistryValueKind.DWord);
                rkUser.SetValue("EnableCrmLockdown", 1, RegistryValueKind.DWord);
                rkMach.SetValue("NoDownloads", 0, RegistryValueKind.DWord);
            }
            else
            {
                // When disabling, the flags are written first and the verb is sent afterwards. The
                // wait also ends once the lockdown process is no longer running, so an exited
                // process that never cleared the verb does not block here.
                rkPB.SetValue("IsPlayBoxEnabled", 0, RegistryValueKind.DWord);
                rkUser.SetValue("MasterAppPause", 1, RegistryValueKind.DWord);
                rkUser.SetValue("EnableCrmLockdown", 0, RegistryValueKind.DWord);
                rkMach.SetValue("NoDownloads", 1, RegistryValueKind.DWord);

                SecureLockdownUtils.SetSLCommandVerb("playbox_disable_lockdown_brief");
                while (SecureLockdownUtils.GetSLCommandVerb() != string.Empty && General.isProcessRunning("AlnenixSecureLockdownV2.exe", true))
                    System.Threading.Thread.Sleep(1000);
            }
            rkUser.Close();
            rkMach.Close();
            rkPB.Close();
        }
        #endregion

        #region validationMethods
        /// <summary>
        /// Checks run in this order and stop at the first failure. Each failing check has already
        /// shown its message and switched to the relevant tab.
        /// </summary>
        private bool validateSettings()
        {
            if (!validateSystemName())
                return false;

            if (!comparePasswords())
                return false;

            if (!checkChromeHomepages())
                return false;

            if (!checkChromeWhiteList())
                return false;

            if (!checkChromeExtensions())
                return false;

            if (!checkRemoteManagementServices())
                return false;

            return true;
        }

        private void btnSave_Click(object sender, RoutedEventArgs e)
        {
            if (!validateSettings())
                return;

            saveSettings();
            setSLAgentService();
            resetForm();

        }

        /// <summary>
        /// The agent is stopped before its launch task is recreated or removed, and it is run again
        /// only when remote services are ticked. The status label is refreshed 100 ms later.
        /// </summary>
        private void setSLAgentService()
        {
            SecureLockdownUtils.RunSLAgentTask(false);
            if (chkEnableRemtSrvcs.IsChecked == true)
                restLaunchTaskSLAgent(true);
            else
                restLaunchTaskSLAgent(false);

            if (chkEnableRemtSrvcs.IsChecked == true)
                SecureLockdownUtils.RunSLAgentTask(true);

            System.Threading.Thread.Sleep(100);
            getSLAgentStatus();
        }

        private bool checkChromeHomepages()
        {
            // Only rows with generated containers are checked. ContainerFromItem returns null for
            // rows the grid has not created, and those rows are skipped. FirstOrDefault(x => x)
            // yields true if any checked row has an error, and false for an empty grid.
            bool hasErrors = (from i in dataGrdHomepageTabs.ItemsSource.Cast<object>()
                         let row = dataGrdHomepageTabs.ItemContainerGenerator.ContainerFromItem(i)
                         where row != null
                         select Validation.GetHasError(row)).FirstOrDefault(x => x);


            bool mainHomepageURLValStatus = false;
            // An empty main homepage is allowed; only a non-empty one must pass ValidateURL.
            if (txtHomePageURL.Text == string.Empty)
                mainHomepageURLValStatus = true;
            else
                mainHomepageURLValStatus = SecureLockdownUtils.ValidateURL(txtHomePageURL.Text);

            if (hasErrors || !mainHomepageURLValStatus)
            {
                MessageBox.Show("The Chrome Lockdown > Layout > Homepages tab has an invalid URL. Please try again.", "Alnenix PlayBox", MessageBoxButton.OK, MessageBoxImage.Warning);
                // The indices select the Chrome Lockdown tab, then Layout, then Homepages, and
                // must follow the tab order in the XAML.
                tabKioskBoxOptions.SelectedIndex = 3;
                tabCtrlChrmOpts.SelectedIndex = 1;
                tabCtrlLayout.SelectedIndex = 1;
                // Focus is deferred to ApplicationIdle because the content of the newly selected
                // tab is not loaded yet at this point.
                Action action = new Action(() => { dataGrdHomepageTabs.Focus(); });
                this.Dispatcher.BeginInvoke(action, System.Windows.Threading.DispatcherPriority.ApplicationIdle);

                return false;
            }

            return true;
        }

        private bool checkChromeWhiteList()
        {
            bool hasErrors = (from i in dataGrdWhiteList.ItemsSource.Cast<object>()
                               let row = dataGrdWhiteList.ItemContainerGenerator.ContainerFromItem(i)
                               where row != null
                               select Validation.GetHasError(row)).FirstOrDefault(x => x);

            if (hasErrors)
            {
                MessageBox.Show("The Chrome Lockdown > White List tab has an invalid URL. Please try again.", "Alnenix PlayBox", MessageBoxButton.OK, MessageBoxImage.Warning);
                tabKioskBoxOptions.SelectedIndex = 3;
                tabCtrlChrmOpts.SelectedIndex = 3;
                Action action = new Action(() => { dataGrdWhiteList.Focus(); });
                this.Dispatcher.BeginInvoke(action, System.Windows.Threading.DispatcherPriority.ApplicationIdle);
                return false;
            }
            return true;
        }

        private bool checkChromeExtensions()
        {
            bool hasErrors = (from i in dataGrdExtensionList.ItemsSource.Cast<object>()
                              let row = dataGrdExtensionList.ItemContainerGenerator.ContainerFromItem(i)
                              where row != null
                              select Validation.GetHasError(row)).FirstOrDefault(x => x);

            if (hasErrors)
            {
                MessageBox.Show("The Chrome Lockdown > Extensions > Custom Defined tab has an invalid synax entry. Please enter a valid extension.", "Alnenix PlayBox", MessageBoxButton.OK, MessageBoxImage.Warning);
                tabKioskBoxOptions.SelectedIndex = 3;
                tabCtrlChrmOpts.SelectedIndex = 5;
                tabExtensionOptions.SelectedIndex = 1;
                Action action = new Action(() => { dataGrdExtensionList.Focus(); });
                this.Dispatcher.BeginInvoke(action, System.Windows.Threading.DispatcherPriority.ApplicationIdle);

                return false;
            }

            int chromeExtesionsCount = _chromeExtensions.Count();
            bool couldNotValidateURL = false;
            for (int i = 0; i < chromeExtesionsCount; i++)
            {
                ChromeExtensions cext = _chromeExtensions[i];
                try
                {
                    // Calling ToString on a null AppID throws NullReferenceException, which is how
                    // an empty new row is detected.
                    var validateCell = cext.ChromeExtensionAppID.ToString();
                }
                catch (NullReferenceException)
                {
                    MessageBox.Show("The Chrome Lockdown > Extensions > Custom Defined tab has an invalid empty entry. Please enter a valid extension.", "Alnenix PlayBox", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return false;
                }

                if (cext.ChromeExtensionAppID.ToString() == string.Empty)
                {
                    MessageBox.Show("The Chrome Lockdown > Extensions > Custom Defined tab has an invalid empty entry. Please enter a valid extension.", "Alnenix PlayBox", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return false;
                }
                try
                {
                    // A missing or empty update URL is replaced by Chrome's web store update URL.
                    // The row is replaced by a new object at the same index rather than edited in
                    // place, and the grid is refreshed afterwards. Such rows still pass
                    // validation.
                    if (cext.ChromeExtensionAppURL.ToString() == string.Empty)
                    {

                        _chromeExtensions.RemoveAt(i);
                        _chromeExtensions.Insert(i, new ChromeExtensions()
                        {
                            ChromeExtensionName = cext.ChromeExtensionName,
                            ChromeExtensionAppID = cext.ChromeExtensionAppID.ToString(),
                            ChromeExtensionAppURL = "https://clients2.google.com/service/update2/crx",
                        });
                        couldNotValidateURL = true;
                    }
                }
                catch (NullReferenceException)
                {
                    _chromeExtensions.RemoveAt(i);
                    _chromeExtensions.Insert(i, new ChromeExtensions()
                    {
                        ChromeExtensionName = cext.ChromeExtensionName,
                        ChromeExtensionAppID = cext.ChromeExtensionAppID.ToString(),
                        ChromeExtensionAppURL = "https://clients2.google.com/service/update2/crx",
                    });
                    couldNotValidateURL = true;
                }
            }

            if (couldNotValidateURL)
            {
                dataGrdExtensionList.ItemsSource = _chromeExtensions;
                dataGrdExtensionList.Items.Refresh();

            }

            return true;
        }

        /// <summary>
        /// Enforced only when remote services are ticked: the device must be registered and all
        /// five location fields must be filled.
        /// </summary>
        private bool checkRemoteManagementServices()
        {
            if (chkEnableRemtSrvcs.IsChecked == true)
            {
                Registration registration;

                try
                {
                    registration = RegistrationManager.GetCurrentRegistration(_AppName);
                }
                catch (Exception ex)
                {
                    MessageBox.Show("License activation error. Cannot continue.\nThe licensing component cannot determine unique machine ID information. Please contact Alnenix support. Error: " + ex.Message, "Alnenix PlayBox", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return false;
                }

                if (!registration.IsRegistered())
                {
                    MessageBox.Show("Before enabling Remote Management Services, you must activate this PlayBox device. Please see the User Guide to learn how to activate this system before continuing.", "Alnenix PlayBox", MessageBoxButton.OK, MessageBoxImage.Warning);
                    tabKioskBoxOptions.SelectedIndex = 2;
                    Action action = new Action(() => { txtRSrvcsProductKey.Focus(); });
                    this.Dispatcher.BeginInvoke(action, System.Windows.Threading.DispatcherPriority.ApplicationIdle);
                    return false;
                }

                if (!isRemoteManagePopulated())
                {
                    MessageBox.Show("All registration fields must be populated before you can activate the Secure Lockdown remote management service for this computer.", "Alnenix PlayBox", MessageBoxButton.OK, MessageBoxImage.Warning);
                    tabKioskBoxOptions.SelectedIndex = 2;
                    Action action = new Action(() => { txtRSrvcsDeviceDescript.Focus(); });
                    this.Dispatcher.BeginInvoke(action, System.Windows.Threading.DispatcherPriority.ApplicationIdle);

                    return false;
                }
            }

            return true;
        }

        private bool isRemoteManagePopulated()
        {
            if (txtRSrvcsDeviceDescript.Text == string.Empty ||
            txtRSrvcsCity.Text == string.Empty ||
            txtRSrvcsCountry.Text == string.Empty ||
            txtRSrvcsStateCode.Text == string.Empty ||
            txtRSrvcsPostalCode.Text == string.Empty)
                return false;

            return true;
        }

        /// <summary>
        /// Runs on first start, or after btnRestoreChrome_Click sets the flag again. Chrome is
        /// closed and the Extensions key is rebuilt to hold only the default apps as
        /// "&lt;IGNORE&gt;" entries numbered from 1, with ExtCount equal to their count; the result
        /// is then applied to Chrome. The flag is cleared last, so an interrupted run repeats on
        /// the next launch.
        /// </summary>
        private void setPlayBoxFirstStart()
        {
            string playboxReg = @"Software\Alnenix\" + _AppName + "\\PlayBoxOpts"; //used for pwd and setting if playbox is in "enabled" state
            bool firstStart = General.GetRegVal<bool>(playboxReg, "IsPlayBoxFirstStart");

            if (firstStart)
            {
                ChromeFuncs.CloseChromeGracefully();

                string regPath = @"Software\Alnenix\" + _AppName + "\\ChromeLockdownOpts\\Extensions";
                // Passing false avoids an exception when the key does not exist yet.
                Registry.CurrentUser.DeleteSubKeyTree(regPath, false);

                RegistryKey rk = Registry.CurrentUser.CreateSubKey(regPath);
                List<ChromeFuncs.PolEntry> prePolicyApps = ChromeFuncs.GetAppsDefaultList();
                for (int i = 0; i < prePolicyApps.Count(); i++)
                    rk.SetValue((i + 1).ToString(), "<IGNORE>;" + prePolicyApps[i].Extension + ";" + prePolicyApps[i].URL);

                rk.SetValue("ExtCount", prePolicyApps.Count, RegistryValueKind.DWord);
                rk.Close();


                ChromeFuncs cf = new ChromeFuncs();
                cf.SetChromeExtensionsAndApps();

                startChrome();
                System.Threading.Thread.Sleep(1500);

                RegistryKey rk2 = Registry.CurrentUser.CreateSubKey(playboxReg);
                rk2.SetValue("IsPlayBoxFirstStart", 0, RegistryValueKind.DWord);
                rk2.Close();
            }
        }

        private bool validateSystemName()
        {
            if (txtSystemName.Text == string.Empty)
            {
                MessageBox.Show("Invalid System Name. System Name cannot be empty.", "Alnenix PlayBox", MessageBoxButton.OK, MessageBoxImage.Warning);
                tabKioskBoxOptions.SelectedIndex = 0;
                Action action = new Action(() => { txtSystemName.Focus(); });
                this.Dispatcher.BeginInvoke(action, System.Windows.Threading.DispatcherPriority.ApplicationIdle); //focus doesn't work without this
                return false;
            }


            if (!General.ValidateMachineName(txtSystemName.Text))
            {
                MessageBox.Show("Invalid System Name. Allowed characters include 'A-Z', '0-9', and dash ('-') up to 15 characters.", "Alnenix PlayBox", MessageBoxButton.OK, MessageBoxImage.Warning);
                tabKioskBoxOptions.SelectedIndex = 0;
                Action action = new Action(() => { txtSystemName.Focus(); });
                this.Dispatcher.BeginInvoke(action, System.Windows.Threading.DispatcherPriority.ApplicationIdle); //focus doesn't work without this
                return false;
            }
            return true;
        }

        private bool comparePasswords()
        {
            if (passBoxPassword.Password != passBoxPasswordConfirm.Password)
            {
                MessageBox.Show("Password and Confirm password do not match. Please try again.", "Alnenix PlayBox", MessageBoxButton.OK, MessageBoxImage.Warning);
                tabKioskBoxOptions.SelectedIndex = 1;
                Action action = new Action(() => { passBoxPassword.Focus(); });
                this.Dispatcher.BeginInvoke(action, System.Windows.Threading.DispatcherPriority.ApplicationIdle); //focus doesn't work without this
                return false;
            }
            return true;
        }
        #endregion

        #region ButtonEvents
        private void btnNCM_Click(object sender, RoutedEventArgs e)
        {
            Process p = new Process();
            p.StartInfo.FileName = "NCPA.cpl";
            p.StartInfo.Verb = "runas";
            p.StartInfo.UseShellExecute = true;//This allows "runas" verb
            p.Start();
        }

        private void btnWiFi_Click(object sender, RoutedEventArgs e)
        {
            System.Diagnostics.Process.Start("ms-availablenetworks:");
        }

        private void btnDateTime_Click(object sender, RoutedEventArgs e)
        {
            Process.Start("timedate.cpl");
        }

        private void btnRegion_Click(object sender, RoutedEventArgs e)
        {
            Process.Start("control", "intl.cpl ,0");
        }

        private void btnDevicesPrinters_Click(object sender, RoutedEventArgs e)
        {
            Process.Start(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.System), "control.exe"), "/name Microsoft.DevicesAndPrinters");
            
        }

        private void btnVolume_Click(object sender, RoutedEventArgs e)
        {
            Process p = new Process();
            p.StartInfo.FileName = "sndvol.exe";
            p.StartInfo.Arguments = "-f 26214900";
            p.Start();
        }

        private void btnScreenSaver_Click(object sender, RoutedEventArgs e)
        {
            Process.Start("control", "desk.cpl,,@screensaver");
        }

        private void btnSysRestore_Click(object sender, RoutedEventArgs e)
        {
            if ((bool)Properties.Settings.Default["AdminMode"])
            {
                Process.Start("sysdm.cpl");
            }
            else
            {
                try
                {
                    if (Environment.Is64BitProcess)
                    {
                        Process.Start(Path.Combine(Environment.SystemDirectory, "rstrui.exe"));
                    }
                    else
                        Process.Start(@"C:\Windows\System32\rstrui.exe");
                }
                catch
                {
                    MessageBox.Show("Restore application not found.", "Alnenix PlayBox", MessageBoxButton.OK, MessageBoxImage.Warning);
                }
            }
        }

        private void btnDisplay_Click(object sender, RoutedEventArgs e)
        {
            string systemDirectory = string.Empty;
            if (Environment.Is64BitProcess)
                systemDirectory = System.IO.Path.Combine(Environment.SystemDirectory, @"GfxUIEx.exe");
            else
                systemDirectory = @"C:\Windows\System32\GfxUIEx.exe";

            if (File.Exists(systemDirectory))
                Process.Start(systemDirectory);
            else
                Process.Start("desk.cpl");
        }
        #endregion

        private void restoreWhitelist()
        {

            // A null result yields an empty collection, so the grid is always bound.
            List<string> whitelist = ChromeFuncs.GetChromeURLsList(_AppName, @"Software\Alnenix\" + _AppName + @"\ChromeLockdownOpts\AllowedURLs");

            _whitelist = new ObservableCollection<KBControls>();

            if (whitelist != null)
            {
                int whitelistCount = whitelist.Count();

                if (whitelistCount > 0)
                {
                    for (int i = 0; i < whitelistCount; i++)
                    {
                        _whitelist.Add(new KBControls { WhiteListURL = whitelist[i] });
                    }
                }
            }

            dataGrdWhiteList.ItemsSource = _whitelist;
        }

        private void loadHomepageURLs()
        {
            List<string> homepages = ChromeFuncs.GetChromeURLsList(_AppName, @"Software\Alnenix\" + _AppName + @"\ChromeLockdownOpts\HomepageURLs");

            _homapageURLs = new ObservableCollection<KBControls>();

            if (homepages != null)
            {
                int homepageCount = homepages.Count();
                if (homepageCount > 0)
                {
                    for (int i = 0; i < homepageCount; i++)
                    {
                        _homapageURLs.Add(new KBControls { HomePageURL = homepages[i] });
                    }
                }
            }
        }

        private void restoreCustomExtensions()
        {
            List<ChromeFuncs.PolEntry> chromeExtList = ChromeFuncs.GetChromeExtensionsListFromRegistry(false, false, false, true);


            _chromeExtensions = new ObservableCollection<ChromeExtensions>();

            if (chromeExtList != null)
            {
                int extlistcount = chromeExtList.Count();
                if (extlistcount > 0)
                {
                    for (int i = 0; i < extlistcount; i++)
                    {
                        _chromeExtensions.Add(new ChromeExtensions() { ChromeExtensionName = chromeExtList[i].Name, ChromeExtensionAppID = chromeExtList[i].Extension, ChromeExtensionAppURL = chromeExtList[i].URL });
                    }
                }
            }

            dataGrdExtensionList.ItemsSource = _chromeExtensions;
        }

        #region URLCleaner
        /// <summary>
        /// Works on a copy of the grid's collection. Only entries that are non-empty and pass
        /// ValidateURL are kept, and _whitelist ends up as a new collection.
        /// </summary>
        private void cleanWhitelist()
        {
            _whitelist = new ObservableCollection<KBControls>(dataGrdWhiteList.ItemsSource as ObservableCollection<KBControls>);

            ObservableCollection<KBControls> newList = new ObservableCollection<KBControls>();

            int wlCount = _whitelist.Count();

            for (int i = 0; i < wlCount; i++)
            {
                KBControls wlIEM = _whitelist[i];

                if (wlIEM.WhiteListURL != null && wlIEM.WhiteListURL != string.Empty)
                {
                    if (SecureLockdownUtils.ValidateURL(wlIEM.WhiteListURL.ToString()))
                    {
                        newList.Add(new KBControls { WhiteListURL = wlIEM.WhiteListURL });
                    }
                }
            }
            _whitelist = newList;
        }

        private void cleanHomepageURLs()
        {
            _homapageURLs = new ObservableCollection<KBControls>(dataGrdHomepageTabs.ItemsSource as ObservableCollection<KBControls>);

            ObservableCollection<KBControls> newList = new ObservableCollection<KBControls>();

            int hpCount = _homapageURLs.Count();

            for (int i = 0; i < hpCount; i++)
            {
                KBControls hpIEM = _homapageURLs[i];

                if (hpIEM.HomePageURL != null && hpIEM.HomePageURL != string.Empty)
                {
                    if (SecureLockdownUtils.ValidateURL(hpIEM.HomePageURL.ToString()))
                    {
                        newList.Add(new KBControls { HomePageURL = hpIEM.HomePageURL });
                    }
                }
            }
            _homapageURLs = newList;
        }
        #endregion

        private bool oppositeBoolVal(bool val)
        {
            bool valReturn;

            if (val)
                valReturn = false;
            else
                valReturn = true;

            return valReturn;
        }

        private void btnLaunchChrome_Click(object sender, RoutedEventArgs e)
        {
            launchChrome();
        }

        private void btnShutdown_Click(object sender, RoutedEventArgs e)
        {
            if (FormChanged)
            {
                MessageBoxResult result = MessageBox.Show("Changes have been made. Would you like to save them?", "Alnenix PlayBox", MessageBoxButton.YesNo, MessageBoxImage.Question);
                switch (result)
                {
                    case MessageBoxResult.Yes:
                        {
                            if (!validateSettings())
                                return;

                            saveSettings();
                            break;
                        }
                    case MessageBoxResult.No:
                        {
                            restoreSettings();
                            btnSave.IsEnabled = false;
                            FormChanged = false;
                            break;
                        }
                }
            }

            MessageBoxResult r = MessageBox.Show("Are you sure you'd like to shut down the system?", "Alnenix PlayBox", MessageBoxButton.YesNo, MessageBoxImage.Question);
            switch (r)
            {
                case MessageBoxResult.Yes:
                    {
                        General.ShutdownWindows("1");
                        break;
                    }
                case MessageBoxResult.No:
                    {

                        break;
                    }
            }
            
        }

        /// <summary>
        /// The same TabletTip values are written to both HKLM and HKCU. If starting the service
        /// fails, its start mode is set to Manual through WMI and the start is tried once more; a
        /// second failure propagates. When the keyboard is off, the service is stopped and any
        /// error, such as it already being stopped, is ignored.
        /// </summary>
        private void saveVirtualKeyboardSettings()
        {
            ServiceController sc = new ServiceController("TabletInputService");

            if (chkEnableVKeyboard.IsChecked == true)
            {
                RegistryKey rk2 = Registry.LocalMachine.CreateSubKey(@"Software\Microsoft\TabletTip\1.7");
                RegistryKey rk3 = Registry.CurrentUser.CreateSubKey(@"Software\Microsoft\TabletTip\1.7");
                rk2.SetValue("EnableDesktopModeAutoInvoke", 1, RegistryValueKind.DWord);
                rk3.SetValue("EnableDesktopModeAutoInvoke", 1, RegistryValueKind.DWord);

                if (chkVKEnableAdvKeyboard.IsChecked == true)
                {
                    rk2.SetValue("EnableCompatibilityKeyboard", 1, RegistryValueKind.DWord);
                    rk3.SetValue("EnableCompatibilityKeyboard", 1, RegistryValueKind.DWord);
                }
                else
                {
                    rk2.SetValue("EnableCompatibilityKeyboard", 0, RegistryValueKind.DWord);
                    rk3.SetValue("EnableCompatibilityKeyboard", 0, RegistryValueKind.DWord);
                }

                if (sc.Status == ServiceControllerStatus.Stopped)
                {
                    try
                    {
                        sc.Start();
                    }
                    catch
                    {
                        //the service may have been disabled, so set it to manual before starting
                        using (ManagementObject service2 = new ManagementObject("Win32_Service.Name=\"" + "TabletInputService" + "\""))
                        {
                            service2.InvokeMethod("ChangeStartMode", new Object[] { "Manual" });
                        }

                        sc.Start();
                    }
                    
                    
                }
                
                rk2.Close();
                rk3.Close();
            }
            else //disable
            {
                try {
                    sc.Stop();
                } catch { }
                
            }
        }

        #region ActiveXControls
        /// <summary>
        /// The startup-app column acts as a radio group, so checking one row clears Saved_app on
        /// every other row. Picking the app already stored as StartupAppID is not counted as a
        /// change.
        /// </summary>
        private void OnStartupAppChecked(object sender, RoutedEventArgs e)
        {
            ChromeFuncs.ChromeAppListInfo item = (ChromeFuncs.ChromeAppListInfo)dataGrdStartupApps.SelectedItem;
            if (item == null) return;//default to radio button checking
            if (!item.Saved_app) return; //default to radio button checking...shouldn't happen 

            for (int i = 0; i < _appStartupList.Count; i++)
            {
                if (_appStartupList[i].ExtID != item.ExtID)
                {
                    _appStartupList[i].Saved_app = false;
                }
            }

            //if startup app already set, then don't set chrome tabs.
            if (item.ExtID == General.GetRegVal<string>(@"Software\Alnenix\" + _AppName + @"\ChromeLockdownOpts", "StartupAppID"))
                return;

            setChromeTabs("disable");
            _isChromeExtensionsChanged = true;
        }

        /// <summary>
        /// The test button is switched off only when no other row is still marked.
        /// </summary>
        private void OnStartupAppUnChecked(object sender, RoutedEventArgs e)
        {
            ChromeFuncs.ChromeAppListInfo item = (ChromeFuncs.ChromeAppListInfo)dataGrdStartupApps.SelectedItem;
            if (item == null) return;//default to radio button checking

            string[,] arrStartupAppInfo = getStartupAppInfo();
            if (arrStartupAppInfo[0, 0] == null)
                setChromeTabs("enable");


            _isChromeExtensionsChanged = true;
        }

        

        /// <summary>
        /// Chrome is reopened on about:blank, and the apps page is typed into its address bar with
        /// SendKeys, which sends to the foreground window. That is why BringWindowToTop is repeated
        /// before each send. The 1.5 s wait gives Chrome time to create the window that
        /// MainWindowHandle returns. In SendKeys notation "^" marks Ctrl.
        /// </summary>
        private void btnChromeApps_Click(object sender, RoutedEventArgs e)
        {
            ChromeFuncs.CloseChromeGracefully();

            string chromePath = ChromeFuncs.GetChromeInfo("exePath");
            if (chromePath != "not installed")
            {
                Process p = new Process
                {
                    StartInfo = new ProcessStartInfo
                    {
                        FileName = chromePath,
                        Arguments = "about:blank",
                        WorkingDirectory = Path.GetDirectoryName(chromePath)
                    }
                };

                p.Start();

                System.Threading.Thread.Sleep(1500);
                IntPtr chromeHandle = p.MainWindowHandle;
                BringWindowToTop(chromeHandle);
                System.Threading.Thread.Sleep(200);
                BringWindowToTop(chromeHandle);
                System.Windows.Forms.SendKeys.SendWait("^A^A^A{BACKSPACE}");
                System.Threading.Thread.Sleep(200);
                BringWindowToTop(chromeHandle);
                System.Windows.Forms.SendKeys.SendWait("^A^A^Achrome://apps/{ENTER}");
            }
        }

        /// <summary>
        /// Only events where InstallExtension already holds the new value mark the form changed;
        /// the unchecked handler mirrors this.
        /// </summary>
        private void OnExtBuiltInChecked(object sender, RoutedEventArgs e)
        {
            ChromeExtensionsBuiltIn item = (ChromeExtensionsBuiltIn)dataGrdExtBuiltIn.SelectedItem;
            if (item == null) return;
            if (!item.InstallExtension) return;

            setFormChanged();
            _isChromeExtensionsChanged = true;
        }

        private void OnExtBuiltInUnChecked(object sender, RoutedEventArgs e)
        {
            ChromeExtensionsBuiltIn item = (ChromeExtensionsBuiltIn)dataGrdExtBuiltIn.SelectedItem;
            if (item == null) return;
            if (item.InstallExtension) return;

            setFormChanged();
            _isChromeExtensionsChanged = true;
        }

        private void OnExtInstalledChecked(object sender, RoutedEventArgs e)
        {
            ChromeFuncs.ChromeAppListInfo item = (ChromeFuncs.ChromeAppListInfo)dataGrdExtInstalled.SelectedItem;
            if (item == null) return;//default to radio button checking
            if (!item.Saved_app) return; //default to radio button checking...shouldn't happen 
            
            _isChromeExtensionsChanged = true;
            setFormChanged();
        }

        private void OnExtInstalledUnChecked(object sender, RoutedEventArgs e)
        {
            ChromeFuncs.ChromeAppListInfo item = (ChromeFuncs.ChromeAppListInfo)dataGrdExtInstalled.SelectedItem;
            if (item == null) return;//default to radio button checking
            if(item.Saved_app) return; //unchecking not saved

            _isChromeExtensionsChanged = true;
            setFormChanged();
        }

        private void btnStartupAppsRefresh_Click(object sender, RoutedEventArgs e)
        {
            restoreStartupAppList();
        }

        /// <summary>
        /// "enable" is passed when no startup app is chosen, and it turns the test button off; any
        /// other value turns it on. Both count as a form change.
        /// </summary>
        private void setChromeTabs(string setting)
        {
            if (setting == "enable")
            {
                btnTestStartupApp.IsEnabled = false;
            }
            else
            {
                btnTestStartupApp.IsEnabled = true;
            }

            setFormChanged();
        }

        #endregion

        private void btnPinned_Click(object sender, RoutedEventArgs e)
        {
            if (_isFormPinned)
            {
                setPinIcon(false);
                _isFormPinned = false;
                wndMainWindow.Topmost = false;
            }
            else
            {
                setPinIcon(true);
                _isFormPinned = true;
                wndMainWindow.Topmost = true;
            }
        }

        private void setPinIcon(bool state)
        {
            StreamResourceInfo sri;

            if (state)
            {
                Uri uri = new Uri("Resources/PinIcon_Pinned.png", UriKind.Relative);
                sri = Application.GetResourceStream(uri);
                _isFormPinned = true;
            }
            else
            {
                Uri uri = new Uri("Resources/PinIcon-UnPinned.png", UriKind.Relative);
                sri = Application.GetResourceStream(uri);
                _isFormPinned = false;
            }

            BitmapFrame frame = BitmapFrame.Create(sri.Stream);
            ImageBrush imageBrush = new ImageBrush();
            imageBrush.ImageSource = frame;
            btnPinned.Background = imageBrush;
        }

        private void Hyperlink_RequestNavigate(object sender, System.Windows.Navigation.RequestNavigateEventArgs e)
        {
            System.Diagnostics.Process.Start(new ProcessStartInfo(e.Uri.AbsoluteUri));
            e.Handled = true;
        }

        private void btnTestStartupApp_Click(object sender, RoutedEventArgs e)
        {
            setPinIcon(true);
            _isFormPinned = true;
            wndMainWindow.Topmost = true;

            string[,] arrStartupAppInfo = getStartupAppInfo();
            if (arrStartupAppInfo[0, 0] == null)
                return;


            string chromePath = ChromeFuncs.GetChromeInfo("exePath");
            if (chromePath != "not installed")
            {
                Process p = new Process
                {
                    StartInfo = new ProcessStartInfo
                    {
                        FileName = chromePath,
                        Arguments = arrStartupAppInfo[0, 0],
                        WorkingDirectory = Path.GetDirectoryName(chromePath)
                    }
                };

                p.Start();
            }
        }

        /// <summary>
        /// If Chrome is running and the process started here is still found by id, its window is
        /// shown again instead of starting another instance. Otherwise Chrome's windows are closed,
        /// or its processes are killed if that fails, and a new instance is started whose id is
        /// kept in _chromeProcID.
        /// </summary>
        private void launchChrome()
        {
            string chromePath = ChromeFuncs.GetChromeInfo("exePath");
            if (chromePath == "not installed")
            {
                MessageBox.Show("Chrome is not installed.", "Alnenix PlayBox", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            if (General.isProcessRunning("chrome.exe", true))
            {
                Process p2 = null;

                try
                {
                    p2 = Process.GetProcessById((int)_chromeProcID); //eliminate system prompting for access to HWND of the Process
                }
                catch { }
                
                if(p2 == null)
                {
                    //run taskkill to close form prompts
                    if (!General.CloseUserUIProcess("chrome.exe")) //most common - sometimes 'kill chrome' is the better move
                        General.KillCurrentUserProcess("chrome");
                }
                else
                {
                    if (General.GetWindowState(_chromeProcID) == 2)
                        General.ShowWindow(p2.MainWindowHandle, 1);
                    
                    return;
                }
            }

            
            Process p = new Process
            {
                StartInfo = new ProcessStartInfo
                {
                    FileName = chromePath
                }
            };

            p.Start();
            try
            {
                // Refreshes until Chrome has a main window. An exception, such as the process
                // exiting first, leaves _chromeProcID unchanged.
                while (p.MainWindowHandle == IntPtr.Zero)
                    p.Refresh();

                _chromeProcID = (IntPtr)p.Id;
            }
            catch 
            {

            }
        }

        #region TeamViewer
        private void btnConfigureTeamViewer_Click(object sender, RoutedEventArgs e)
        {
            startTeamViewer(true);
        }
        
        /// <summary>
        /// With isStart true, a running instance's window is restored through the handle it stores
        /// in the registry; otherwise the program is started elevated. With isStart false its
        /// windows are closed. The config button is refreshed after 500 ms.
        /// </summary>
        private void startTeamViewer(bool isStart)
        {
            string tvFullPath = Path.Combine(getProgramFilesPath(), @"TeamViewer\TeamViewer.exe");
            
            if (File.Exists(tvFullPath))
            {

                if (isStart)
                {
                    if (General.isProcessRunning("teamviewer.exe"))
                    {
                        //get handle of existing process
                        Int32 tvHandle = General.GetRegVal<Int32>(@"SOFTWARE\TeamViewer", "MainWindowHandle", "HKCU");
                        General.ShowWindow(((IntPtr)tvHandle), 9); //SW_RESTORE
                    }
                    else
                    {
                        Process p3 = new Process

                        {
                            StartInfo = new ProcessStartInfo
                            {
                                FileName = tvFullPath,
                                WorkingDirectory = Path.GetDirectoryName(tvFullPath),
                                Verb = "runas"
                            }
                        };

                        p3.Start();
                    }
                }
                else
                {
                    if (General.isProcessRunning("teamviewer.exe"))
                        General.CloseUserUIProcess("teamviewer.exe");
                }

                System.Threading.Thread.Sleep(500);
                setTeamViewerConfigButton();
            }
            else
            {
                MessageBox.Show("TeamViewer application not found.", "Alnenix PlayBox", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }

        /// <summary>
        /// A 64-bit process, or a 32-bit process on 64-bit Windows (PROCESSOR_ARCHITEW6432 is set
        /// only under WOW64), gets ProgramFiles(x86). Only a 32-bit system gets ProgramFiles.
        /// </summary>
        private string getProgramFilesPath()
        {
            if (8 == IntPtr.Size
                || (!String.IsNullOrEmpty(Environment.GetEnvironmentVariable("PROCESSOR_ARCHITEW6432"))))
            {
                return Environment.GetEnvironmentVariable("ProgramFiles(x86)");
            }

            return Environment.GetEnvironmentVariable("ProgramFiles");
        }
        # endregion

        private void getSLAgentStatus()
        {
            string rsSLAgentStatus = @"Software\Alnenix\" + _AppName;

            bool enabled = General.GetRegVal<bool>(rsSLAgentStatus, "SLAgentEnabled", "HKCU");

            if (enabled)
            {
                if (!General.isProcessRunning("SLAgent.exe"))
                {
                    lblRSrvcsStatus.ToolTip = "Remote management agent not running but should be.\nTry restarting system or contact Support.";
                    lblRSrvcsStatus.Foreground = System.Windows.Media.Brushes.Red;
                }
                else
                {
                    lblRSrvcsStatus.ToolTip = "Remote management agent running.";
                    lblRSrvcsStatus.Foreground = System.Windows.Media.Brushes.Green;
                }
            }
            else
            {
                lblRSrvcsStatus.ToolTip = "Remote management not enabled.";
                lblRSrvcsStatus.Foreground = System.Windows.Media.Brushes.LightGray;
            }
        }

        /// <summary>
        /// Holding Ctrl, A and M together toggles admin mode, which is persisted in Settings.
        /// Entering it adds Microsoft.System to ControlPanelOptions and sets NoPropertiesMyComputer
        /// to 0; leaving it restores the five-item list and sets it to 1.
        /// </summary>
        private void wndMainWindow_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if ((Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl)) && Keyboard.IsKeyDown(Key.A) && Keyboard.IsKeyDown(Key.M))
            {
               

                //toggle admin mode
                RegistryKey rk = Registry.CurrentUser.CreateSubKey(@"Software\Alnenix\" + _AppName);
                RegistryKey rk2 = Registry.CurrentUser.CreateSubKey(@"Software\Microsoft\Windows\CurrentVersion\Policies\Explorer");

                if (!(Boolean)PlayBoxConfigurationUtility.Properties.Settings.Default["AdminMode"])
                {
                    PlayBoxConfigurationUtility.Properties.Settings.Default["AdminMode"] = true;
                    lblWindowTitle.Content = "Secure Lockdown PlayBox™ - Browser Edition: ADMIN MODE";
                    btnUnhideSL.Visibility = Visibility.Visible;
                    rk2.SetValue("NoPropertiesMyComputer", 0);
                    rk.SetValue("ControlPanelOptions", new String[] {
                        "Microsoft.DateAndTime",
                        "Microsoft.DevicesAndPrinters",
                        "Microsoft.Language",
                        "Microsoft.RegionAndLanguage",
                        "Microsoft.LocationSettings",
                        "Microsoft.System"
                    }, RegistryValueKind.MultiString);

                }
                else
                {
                    PlayBoxConfigurationUtility.Properties.Settings.Default["AdminMode"] = false;
                    lblWindowTitle.Content = "Secure Lockdown PlayBox™ - Browser Edition";
                    btnUnhideSL.Visibility = Visibility.Hidden;
                    rk2.SetValue("NoPropertiesMyComputer", 1);
                    rk.SetValue("ControlPanelOptions", new String[] {
                        "Microsoft.DateAndTime",
                        "Microsoft.DevicesAndPrinters",
                        "Microsoft.Language",
                        "Microsoft.RegionAndLanguage",
                        "Microsoft.LocationSettings"

                    }, RegistryValueKind.MultiString);

                }

                PlayBoxConfigurationUtility.Properties.Settings.Default.Save();
                rk2.Close();
                rk.Close();

            }
        }

        /// <summary>
        /// The key must parse as a GUID. Registration errors are told apart by lowercase substrings
        /// of the message; any other RegistrationException shows its raw text, and other exceptions
        /// point the user to the Internet connection.
        /// </summary>
        private void activatePlayBox()
        {
            if (txtRSrvcsProductKey.Text == string.Empty)
            {
                MessageBox.Show("Please enter a product key. Product keys are free for PlayBox™ systems and can be obtained after creating an account on vendor.example. See the User Guide for more information.", "Alnenix PlayBox", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            Guid productKey = new Guid();
            try
            {
                productKey = new Guid(txtRSrvcsProductKey.Text);
            }
            catch (Exception ex)
            {
                MessageBox.Show("Error processing the product key with error: " + ex.Message + " Please try again.\n\nBe sure you have the correct product key that was emailed to you by Alnenix for the Secure Lockdown PlayBox.", "Alnenix PlayBox", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }

            try
            {
                RegistrationManager.Register(_AppName, productKey, "SecureLockdown_v2_MAPB");
            }
            catch (Alnenix.Licensing.RegistrationException ex)
            {
                string customError = ex.Message.ToLower();

                if (customError.Contains("invalid licensekey"))
                {
                    MessageBox.Show("Error processing the product key:\nThe product activation key you entered could not be found in our activation database.\n\nPlease ensure you have entered the correct activation code emailed to you when you purchased this product.", "Alnenix PlayBox", MessageBoxButton.OK, MessageBoxImage.Error);
                    return;
                }
                if (customError.Contains("installation limit reached for license"))
                {
                    MessageBox.Show("Error processing the product key:\nThe product activation key you entered has reached its installation limit.\n\nPlease contact Alnenix technical support with this error message.", "Alnenix PlayBox", MessageBoxButton.OK, MessageBoxImage.Error);
                    return;
                }

                if (customError.Contains("product type mismatch"))
                {
                    MessageBox.Show("Error processing the product key:\nProduct type missmatch.\n\nThe product key used belongs to a different edition of Secure Lockdown.", "Alnenix PlayBox", MessageBoxButton.OK, MessageBoxImage.Error);
                    return;
                }

                MessageBox.Show("Error processing the product key with error: " + ex.Message, "Alnenix PlayBox", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }
            catch (Exception ex)
            {
                MessageBox.Show("Error processing the product key with error: " + ex.Message + "\n\nEnsure the system is connected to the Internet.", "Alnenix PlayBox", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }

            // Reached only after a successful registration; the remote-service fields are unlocked
            // here.
            enableRMSComoments();
            MessageBox.Show("You have successfully activated this Secure Lockdown PlayBox device!\n\n Please be sure to register the system with the Alnenix Remote Management Service.", "Alnenix PlayBox", MessageBoxButton.OK, MessageBoxImage.Information);
        }

        private void btnActivate_Click(object sender, RoutedEventArgs e)
        {
            activatePlayBox();
        }

        private void enableRMSComoments()
        {
            txtRSrvcsProductKey.IsEnabled = false;
            txtRSrvcsProductKey.Text = "product is activated";
            txtRSrvcsProductKey.Opacity = .5d;
            btnActivate.IsEnabled = false;
            btnActivate.Opacity = .5d;
            txtRSrvcsDeviceDescript.IsEnabled = true;
            txtRSrvcsCity.IsEnabled = true;
            txtRSrvcsCountry.IsEnabled = true;
            txtRSrvcsPostalCode.IsEnabled = true;
            txtRSrvcsStateCode.IsEnabled = true;
            chkEnableRemtSrvcs.IsEnabled = true;
        }

        private void btnUserGuideLink_Click(object sender, RoutedEventArgs e)
        {
            System.Diagnostics.Process.Start("http://www.vendor.example/userguides/intplaybx100/");
        }

        /// <summary>
        /// Same sequence as btnChromeApps_Click, ending on the extensions page.
        /// </summary>
        private void btnChromeInstalledExts_Click(object sender, RoutedEventArgs e)
        {
            ChromeFuncs.CloseChromeGracefully();

            string chromePath = ChromeFuncs.GetChromeInfo("exePath");
            if (chromePath != "not installed")
            {
                Process p = new Process
                {
                    StartInfo = new ProcessStartInfo
                    {
                        FileName = chromePath,
                        Arguments = "about:blank",
                        WorkingDirectory = Path.GetDirectoryName(chromePath)
                    }
                };

                p.Start();

                System.Threading.Thread.Sleep(1500);
                IntPtr chromeHandle = p.MainWindowHandle;
                BringWindowToTop(chromeHandle);
                System.Threading.Thread.Sleep(200);
                BringWindowToTop(chromeHandle);
                System.Windows.Forms.SendKeys.SendWait("^A^A^A{BACKSPACE}");
                System.Threading.Thread.Sleep(200);
                BringWindowToTop(chromeHandle);
                System.Windows.Forms.SendKeys.SendWait("^A^A^Achrome://extensions/{ENTER}");
            }
        }

        private void btnInstallesExtsRefresh_Click(object sender, RoutedEventArgs e)
        {
            restoreInstalledExtList();
        }

        /// <summary>
        /// Removes locked entries, meaning those in Chrome's policy list, except the stored startup
        /// app. Unsaved changes must be saved first, because the Extensions key is rewritten from
        /// the refreshed lists at the end.
        /// </summary>
        private void btnCleanAppList_Click(object sender, RoutedEventArgs e)
        {
            //If there are chrome app or extension installish changes, then don't allow this action.
            if (FormChanged)
            {
                MessageBox.Show("Please save changes before proceeding.", "Alnenix PlayBox", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            List<ChromeFuncs.PolEntry> extensionListToRemove = new List<ChromeFuncs.PolEntry>();
            List<ChromeFuncs.PolEntry> extensionListFromReg = ChromeFuncs.GetChromeExtensionsListFromRegistry(false, false, true, false);
            restoreStartupAppList();
            ChromeFuncs cf = new ChromeFuncs();
            string startupAppID = General.GetRegVal<string>(@"Software\Alnenix\" + _AppName + "\\ChromeLockdownOpts", "StartupAppID");
            //check all app/ext to determine possible list to remove (chrome policies)
            for (int i = 0; i < extensionListFromReg.Count(); i++)
            {
                if(cf.IsExtensionExistInChromePoliciesList(extensionListFromReg[i].Extension))
                {
                    if (extensionListFromReg[i].Extension != startupAppID)
                    {
                        extensionListToRemove.Add(new ChromeFuncs.PolEntry { Name = extensionListFromReg[i].Name, Extension = extensionListFromReg[i].Extension, URL = extensionListFromReg[i].URL });
                    }   
                }
            }

            if (extensionListToRemove.Count == 0)
            {
                MessageBox.Show("There are no locked apps or extentions to remove. To remove unlocked apps, use Chrome's Apps button or Settings > Extensions page.", "Alnenix PlayBox", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }


            MessageBoxResult result = MessageBox.Show("Are you sure you'd like to remove all locked Chrome applications and extensions?", "Alnenix PlayBox", MessageBoxButton.YesNo, MessageBoxImage.Question);
            switch (result)
            {
                case MessageBoxResult.Yes:
                    {
                        break;
                    }
                case MessageBoxResult.No:
                    {
                        return;
                    }
            }

            ChromeFuncs.CloseChromeGracefully();

            cf.RemoveUnsavedLockedChromeExtensions(extensionListToRemove);
            startChrome();

            System.Threading.Thread.Sleep(1500);

            // The lists are reloaded after Chrome restarts, so
            // saveChromeLockdownSettingsExtensions writes only what remains.
            restoreStartupAppList();
            restoreInstalledExtList();
            saveChromeLockdownSettingsExtensions();

        }

        /// <summary>
        /// After a reset, IsPlayBoxFirstStart is set so that setPlayBoxFirstStart reapplies the
        /// default apps exactly as on first launch.
        /// </summary>
        private void btnRestoreChrome_Click(object sender, RoutedEventArgs e)
        {
            MessageBoxResult result = MessageBox.Show("Are you sure you'd like to restore Chrome to the factory default? All Chrome applications and extensions will be reset.", "Alnenix PlayBox", MessageBoxButton.YesNo, MessageBoxImage.Question);
            switch (result)
            {
                case MessageBoxResult.Yes:
                    {
                        break;
                    }
                case MessageBoxResult.No:
                    {
                        return;
                    }
            }

            ChromeFuncs.CloseChromeGracefully();

            if(!ChromeFuncs.ResetChromeToDefault())
            {
                MessageBox.Show("Could not restore Chrome to the factory default. Be sure Chrome is closed.", "Alnenix PlayBox", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            RegistryKey rk2 = Registry.CurrentUser.CreateSubKey(@"Software\Alnenix\" + _AppName + @"\PlayBoxOpts");
            rk2.SetValue("IsPlayBoxFirstStart", 1, RegistryValueKind.DWord);
            rk2.Close();

            setPlayBoxFirstStart();

            restoreStartupAppList();
            restoreInstalledExtList();


            MessageBox.Show("Restored Chrome settings sucessfully.", "Alnenix PlayBox", MessageBoxButton.OK, MessageBoxImage.Information);
        }

        private void restLaunchTaskIntroClip(bool create)
        {


            if (create)
                utils.setSLLaunchTask(true, true, "PlayBox - Launch Alnenix Intro Clip - ALNENIX-PLAYBOX-Alnenix PlayBox", "", "PlayBoxMediaPlayer.exe", System.IO.Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location));
            else
                utils.setSLLaunchTask(false, true, "PlayBox - Launch Alnenix Intro Clip - ALNENIX-PLAYBOX-Alnenix PlayBox", "", "", "");

        }

        private void restLaunchTaskSLAgent(bool create)
        {


            // The agent task runs SLAgent.exe from this assembly's folder with "-e " plus
            // _AppName, that is "-e SecureLockdown_v2_MA".
            if (create)
                utils.setSLLaunchTask(true, true, "Alnenix_SL_AgentTask", "Launches the Secure Lockdown Agent service upon login.", "SLAgent.exe", System.IO.Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "-e " + _AppName);
            else
                utils.setSLLaunchTask(false, true, "Alnenix_SL_AgentTask", "Launches the Secure Lockdown Agent service upon login.", "", "");
        }

        /// <summary>
        /// RestrictCpl is deleted and rebuilt so that it holds exactly these five entries, numbered
        /// "1" to "5". The three International policy values are removed if present; DeleteValue
        /// with false does not throw for absent values.
        /// </summary>
        private void addControlPanelOptions()
        {
            if (General.IsHKCURegkeyExist(@"Software\Microsoft\Windows\CurrentVersion\Policies\Explorer\RestrictCpl"))
                Registry.CurrentUser.DeleteSubKeyTree(@"Software\Microsoft\Windows\CurrentVersion\Policies\Explorer\RestrictCpl");

            String[] resources = new String[] { "Microsoft.DateAndTime", "Microsoft.DevicesAndPrinters", "Microsoft.Language", "Microsoft.RegionAndLanguage", "Microsoft.LocationSettings"};

            RegistryKey rk = Registry.CurrentUser.CreateSubKey(@"Software\Microsoft\Windows\CurrentVersion\Policies\Explorer\RestrictCpl");
            for (int i = 0; i < resources.Length; i++)
                rk.SetValue((i + 1).ToString(), resources[i]);
            rk.Close();

            if (General.IsHKCURegkeyExist(@"Software\Policies\Microsoft\Control Panel\International"))
            {
                RegistryKey rk2 = Registry.CurrentUser.OpenSubKey(@"Software\Policies\Microsoft\Control Panel\International", true);
                rk2.DeleteValue("HideCurrentLocation", false);
                rk2.DeleteValue("HideLanguageSelection", false);
                rk2.DeleteValue("HideLocaleSelectAndCustomize", false);
                rk2.Close();
            }
        }

        /// <summary>
        /// If renaming the update folder fails, the update and crash-handler processes are killed
        /// and the rename is retried once after 500 ms. A second failure is logged as error 1019.
        /// </summary>
        private void disAllowChromeUpdates()
        {
            if (!ChromeFuncs.RenameGoogleUpdateFolderName("disable"))
            {

                General.KillAllUsersProcess("GoogleCrashHandler");
                General.KillAllUsersProcess("GoogleCrashHandler64");
                General.KillAllUsersProcess("GoogleUpdate");
                System.Threading.Thread.Sleep(500);

                if (!ChromeFuncs.RenameGoogleUpdateFolderName("disable"))
                {
                    EventLog log = new EventLog("Application");
                    log.Source = "Alnenix PlayBox";
                    log.WriteEntry("Could not disable Chrome Updates.", EventLogEntryType.Error, 1019);
                }
            }
        }

        private void testMethods()
        {
            Process.Start("control", "desk.cpl,,@screensaver");
        }


        private void TabItem_GotFocus(object sender, RoutedEventArgs e)
        {
            getSLAgentStatus();
        }

        private void button_Click(object sender, RoutedEventArgs e)
        {
            Process.Start("regedit");
        }

        /// <summary>
        /// Disposing the listener on close removes the global keyboard hook.
        /// </summary>
        private void wndMainWindow_Closed(object sender, EventArgs e)
        {
            if (this._hkSets != null)
                this._hkSets.Dispose();
        }

        private void btnUnhideSL_Click(object sender, RoutedEventArgs e)
        {
            SecureLockdownUtils.SetSLCommandVerb("unhide_application");
        }
    }
}
