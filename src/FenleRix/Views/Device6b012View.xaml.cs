/*
 * Drives a WPF page for one mouse model: it shows its images and its settings lists, and it opens
 * per-button editors. The view finishes loading only after three parts are done. The model arrives
 * through SetDeviceModel, the images are read in the constructor, and the video step completes at
 * once. CheckLoadingCompleted then replays a deferred Loaded event and tells the core window,
 * once. Clicking a button, the gesture area or the thumb wheel opens one handler control over the
 * first tab. Closing it runs in two steps: DeviceTabShade_MouseDown asks the handlers to end, and
 * TaskSelectKilled removes them and re-enables the page. Setting changes are written to the shared
 * device model, serialized to disk and sent to the manager, and pointer-speed edits are debounced
 * by a timer first.
 */
using FenleRix.Models;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using FenleRix.Controls;
using FenleRix.Util;
using System.IO;
using Calbelia;
using System.Reflection;
using System.Windows.Media.Animation;

namespace FenleRix.Views
{
    /// <summary>
    /// Interaction logic for Device6b012View.xaml
    /// </summary>
    public partial class Device6b012View : UserControl, IMouseUI, IDeviceUI, ICustomGestureUpdates, IDeviceHostInfoUpdate
    {
        #region User Interface

        #region Public Members
        #region Dependency Properties
        /// <summary>
        /// CoreWindow is set once by the parameterized constructor, and its private setter keeps it
        /// that way. Nearly every UI action forwards to it, so the parameterless constructor alone
        /// leaves it null.
        /// </summary>
        public static readonly DependencyProperty CoreWindowProperty = DependencyProperty.Register("CoreWindow", typeof(ICoreUI), typeof(Device6b012View), new PropertyMetadata(null));
        public static readonly DependencyProperty PointClickOptionsProperty = DependencyProperty.Register("PointClickOptions", typeof(ObservableCollection<IGestureOption>),
            typeof(Device6b012View), new PropertyMetadata(null));
        public static readonly DependencyProperty AdditionalOptionsProperty = DependencyProperty.Register("AdditionalOptions", typeof(ObservableCollection<IGestureOption>),
            typeof(Device6b012View), new PropertyMetadata(null));
        public static readonly DependencyProperty DeviceNameProperty = DependencyProperty.Register("DeviceName", typeof(string),
            typeof(Device6b012View), new PropertyMetadata(string.Empty));
        /// <summary>
        /// PS_MinValue, PS_MaxValue and PS_CurValue hold pointer-speed values for binding. Changes
        /// to PS_CurValue are watched in the constructor and restart the save timer.
        /// </summary>
        public static readonly DependencyProperty PS_MinValueProperty = DependencyProperty.Register("PS_MinValue", typeof(int),
            typeof(Device6b012View), new PropertyMetadata(0));
        public static readonly DependencyProperty PS_MaxValueProperty = DependencyProperty.Register("PS_MaxValue", typeof(int),
            typeof(Device6b012View), new PropertyMetadata(0));
        public static readonly DependencyProperty PS_CurValueProperty = DependencyProperty.Register("PS_CurValue", typeof(int),
            typeof(Device6b012View), new PropertyMetadata(0));
        public static readonly DependencyProperty IsSmoothScrollEnabledProperty = DependencyProperty.Register("IsSmoothScrollEnabled", typeof(bool), typeof(Device6b012View), new PropertyMetadata(false));
        public static readonly DependencyProperty IsScrollDirectionReversedProperty = DependencyProperty.Register("IsScrollDirectionReversed", typeof(bool), typeof(Device6b012View), new PropertyMetadata(false));
        /// <summary>
        /// Set by EnableAreas and DisableAreas around an open button handler, for the XAML to bind
        /// against.
        /// </summary>
        public static readonly DependencyProperty IsPartiallyDisabledProperty = DependencyProperty.Register("IsPartiallyDisabled", typeof(bool), typeof(Device6b012View), new PropertyMetadata(false));
        #endregion

        /// <summary>
        /// Formatted with {0:x4} or {1:x4}, this gives the lowercase text 6b012, which is used in
        /// the image folder paths built by LoadImages.
        /// </summary>
        public const uint DEVICE_ID = 0x6B012;

        public uint DeviceId
        {
            get { return DEVICE_ID; }
        }

        public UserControl Actual
        {
            get
            {
                return this;
            }
        }

        public ICoreUI CoreWindow
        {
            get { return (ICoreUI)GetValue(CoreWindowProperty); }
            private set { SetValue(CoreWindowProperty, value); }
        }
        public ObservableCollection<IGestureOption> PointClickOptions
        {
            get { return (ObservableCollection<IGestureOption>)GetValue(PointClickOptionsProperty); }
            set { SetValue(PointClickOptionsProperty, value); }
        }
        public ObservableCollection<IGestureOption> AdditionalOptions
        {
            get { return (ObservableCollection<IGestureOption>)GetValue(AdditionalOptionsProperty); }
            set { SetValue(AdditionalOptionsProperty, value); }
        }
        public string DeviceName
        {
            get { return (string)GetValue(DeviceNameProperty); }
            set { SetValue(DeviceNameProperty, value); }
        }
        /// <summary>
        /// Each get builds a new BitmapImage, so bindings that read it again get a fresh object. A
        /// failure to resolve or decode the pack resource yields null rather than an exception.
        /// </summary>
        public ImageSource DeviceLogoImageSource
        {
            get
            {
                // The geo id picks the regional logo file name. For example, 45 selects
                // KeyboardLogoChina.png, 122 selects KeyboardLogoJapan.png, and any other value
                // selects KeyboardLogoOther.png.
                int geoId = RegionHelper.GetUserGeoId();
                string region = 45 == geoId ? "China" : 122 == geoId ? "Japan" : "Other";
                BitmapImage logo = new BitmapImage();
                string asmName = GetType().Assembly.GetName().Name;
                string uri = string.Format("pack://application:,,,/{0};component/Resources/Images/KeyboardLogo{1}.png", asmName, region);
                try
                {
                    logo.BeginInit();
                    // OnLoad reads the whole image during EndInit, and IgnoreImageCache skips any
                    // cached copy of the same URI. Together they make EndInit raise any load error
                    // inside this try block.
                    logo.CacheOption = BitmapCacheOption.OnLoad;
                    logo.CreateOptions = BitmapCreateOptions.IgnoreImageCache;
                    logo.UriSource = new Uri(uri);
                    logo.EndInit();
                }
                catch (Exception)
                {
                    return null;
                }
                return logo;
            }
        }
        public BitmapImage DeviceImage
        {
            get { return _devImg; }
        }
        /// <summary>
        /// A new brush is built on every get, wrapping DeviceImage stretched uniformly and
        /// centered. If the device image was not found, the brush has no image source.
        /// </summary>
        public ImageBrush DeviceImageBrush
        {
            get
            {
                ImageBrush brush = new ImageBrush();
                brush.ImageSource = DeviceImage;
                brush.Stretch = Stretch.Uniform;
                brush.AlignmentX = AlignmentX.Center;
                brush.AlignmentY = AlignmentY.Center;
                return brush;
            }
        }
        /// <summary>
        /// DeviceImagePoint and DeviceImageSize are fixed layout values that the XAML reads. They
        /// do not depend on the loaded image.
        /// </summary>
        public Point DeviceImagePoint
        {
            get { return new Point(25, 134); }
        }
        public Size DeviceImageSize
        {
            get { return new Size(950, 327); }
        }
        public BitmapImage DeviceShadowImage
        {
            get { return _devShadowImg; }
        }
        public BitmapImage DeviceSideViewImage
        {
            get { return _devSideViewImg; }
        }
        public ImageBrush DeviceSideViewImageBrush
        {
            get
            {
                ImageBrush brush = new ImageBrush();
                brush.ImageSource = DeviceSideViewImage;
                brush.Stretch = Stretch.Uniform;
                brush.AlignmentX = AlignmentX.Center;
                brush.AlignmentY = AlignmentY.Center;
                return brush;
            }
        }
        public BitmapImage DeviceSideViewShadowImage
        {
            get { return _devSideViewShadowImg; }
        }
        /// <summary>
        /// The ImageScale values default to 1.00 and are replaced only when LoadImages finds image
        /// data. That method limits them to the range 0.5 to 1.0.
        /// </summary>
        public double ImageScaleTwo
        {
            get { return _imageScale2; }
        }
        public double ImageScaleThree
        {
            get { return _imageScale3; }
        }
        public double ImageScaleFour
        {
            get { return _imageScale4; }
        }
        public double ImageScaleSeven
        {
            get { return _imageScale7; }
        }
        /// <summary>
        /// The view model is shared by the whole view: ResetFeatureOptions, SetWheelModeHint, the
        /// timer tick and ScrollOption_Changed all read or edit DeviceModel.Device.Features in
        /// place.
        /// </summary>
        public DeviceViewModel DeviceModel
        {
            get { return _viewModel; }
            protected set { _viewModel = value; }
        }
        public int PS_MinValue
        {
            get { return (int)GetValue(PS_MinValueProperty); }
            set { SetValue(PS_MinValueProperty, value); }
        }
        public int PS_MaxValue
        {
            get { return (int)GetValue(PS_MaxValueProperty); }
            set { SetValue(PS_MaxValueProperty, value); }
        }
        public int PS_CurValue
        {
            get { return (int)GetValue(PS_CurValueProperty); }
            set { SetValue(PS_CurValueProperty, value); }
        }
        public bool IsSmoothScrollEnabled
        {
            get { return (bool)GetValue(IsSmoothScrollEnabledProperty); }
            set { SetValue(IsSmoothScrollEnabledProperty, value); }
        }
        public bool IsScrollDirectionReversed
        {
            get { return (bool)GetValue(IsScrollDirectionReversedProperty); }
            set { SetValue(IsScrollDirectionReversedProperty, value); }
        }
        public bool IsPartiallyDisabled
        {
            get { return (bool)GetValue(IsPartiallyDisabledProperty); }
            set { SetValue(IsPartiallyDisabledProperty, value); }
        }

        /// <summary>
        /// Set by SetVideoInfo and not read anywhere else in this class.
        /// </summary>
        Models.Device.VideoInfo.VideoInfo _videoInfo;
        /// <summary>
        /// Tracks which software-update flow this view started: None, VideoDownload or
        /// ManualUpdateVideo. ReturnFromModal and SoftwareUpdates act on it.
        /// </summary>
        UpdateTypes _curUpdateType;
        /// <summary>
        /// True when the Loaded event fired before all loading finished. CheckLoadingCompleted then
        /// replays that handler once.
        /// </summary>
        bool _isWaitingForLoad;
        /// <summary>
        /// The three flags below feed CheckLoadingCompleted. This one becomes true only when all
        /// three are true.
        /// </summary>
        bool _isAllLoadingComplete;
        bool _isModelLoadComplete;
        bool _isImageLoadComplete;
        bool _isVideoLoadComplete;
        /// <summary>
        /// Lets PointClickOptionsList_SelectionChanged ignore the first qualifying selection event.
        /// </summary>
        bool _hasPointClickOptionsChanged;
        /// <summary>
        /// Set when a fade-out starts, and cleared by AddedToView or FadeOut_Completed.
        /// FadeOut_Completed hides the view only while it is set.
        /// </summary>
        bool _isAnimatingOut;

        /// <summary>
        /// Read-only view of the combined loading state that CheckLoadingCompleted computes.
        /// </summary>
        public bool IsFullLoadComplete
        {
            get { return _isAllLoadingComplete; }
        }

        /// <summary>
        /// Each call replaces the model and rebuilds all option controls from it.
        /// DeviceFullLoadComplete is only reported on the first time all three loading parts
        /// finish.
        /// </summary>
        public void SetDeviceModel(DeviceViewModel model)
        {
            _viewModel = model;
            DeviceName = model.DeviceName;
            _isModelLoadComplete = true;
            ResetFeatureOptions();
            CheckLoadingCompleted();
        }

        /// <summary>
        /// Stores the video info. LoadVideoCompleted does no work here, so the stored value changes
        /// nothing on screen.
        /// </summary>
        public void SetVideoInfo(Models.Device.VideoInfo.VideoInfo vInfo)
        {
            _videoInfo = vInfo;
            LoadVideoCompleted();
        }

        /// <summary>
        /// Called whenever this view is shown again. Clearing _isAnimatingOut stops a fade-out that
        /// is still running from hiding the view that is now being shown.
        /// </summary>
        public void AddedToView(bool fromDevSel)
        {
            if (_isAnimatingOut)
            {
                _isAnimatingOut = false;
            }
            // On the first render the Loaded handler runs FadeIn, so it is only called directly
            // here once _firstRender has been cleared.
            if (!_firstRender)
            {
                FadeIn(fromDevSel);
            }
            AddDevButton.SetButtonState(_firstRender);
            _wasFromDeviceSelect = fromDevSel;
            // Always returns to the first tab.
            DeviceTabControl.SelectedIndex = 0;
            // Setting IsChecked raises the checkbox Changed event only when the value really
            // changes, or when it was null. The flag is raised in just those cases, so
            // SwapLeftRight_Changed ignores this programmatic update and does not toggle the
            // global state back.
            _isGlobalSwapUpdating = GlobalButtonSwapCheckbox.IsChecked != CoreWindow.Actual.IsGlobalButtonSwapEnabled || GlobalButtonSwapCheckbox.IsChecked == null;
            GlobalButtonSwapCheckbox.IsChecked = CoreWindow.Actual.IsGlobalButtonSwapEnabled;
            //Show control or run instant transition
            Storyboard other = PresentationGrid.TryFindResource("InstantLeftStoryboard") as Storyboard;
            // The storyboard is looked up by key and started only if found, so a missing resource
            // skips the transition without error.
            if (null != other)
            {
                other.Begin();
            }
        }
        public void RemovedFromView()
        {
            // Only an open key handler is closed here. Open gesture and thumb handlers are left as
            // they are.
            if (null != _keyOpts)
            {
                DeviceTabShade_MouseDown(this, null);//tell TaskSelect to shut down
            }
        }
        public void EnableAreas()
        {
            IsPartiallyDisabled = false;
        }
        public void DisableAreas()
        {
            IsPartiallyDisabled = true;
        }
        public void ShowModal(ModalTypes type, string message)
        {
            CoreWindow.ShowModal(type, message);
        }
        /// <summary>
        /// Only the software-update-complete modal shown during a manual update is acted on.
        /// Option2 sends the install request, and any other button ends the manual-update state.
        /// </summary>
        public void ReturnFromModal(ModalTypes type, ButtonTypes button)
        {
            if (ModalTypes.SoftwareUpdateComplete == type && UpdateTypes.ManualUpdateVideo == _curUpdateType)
            {
                if (button == ButtonTypes.Option2)
                {
                    //Yes
                    PostToMgr.SendInstallPendingUpdates();
                }
                else
                {
                    _curUpdateType = UpdateTypes.None;
                }
            }
        }
        /// <summary>
        /// The steps run in order. The in-memory device is replaced with the default copy and
        /// written to disk, then the manager is told. The option controls are rebuilt from the
        /// restored model, the more-settings panel is reset, and saved custom-gesture states are
        /// dropped so later gesture editors open without them.
        /// </summary>
        public void RestoreDefaults()
        {
            //Reset values back to default (in-memory)
            DeviceModel.Device = DeviceModel.DefaultDevice;
            //Store restored defaults out to disk
            Models.Device.DeviceFactory.SerializeDevice(DeviceModel.Device);
            //Tell manager to restore defaults
            PostToMgr.SendRestoreDefaults(DeviceId);
            //Reset all features back to what they were by reloading stuff
            ResetFeatureOptions();
            MoreSettingsCtl.Reset();
            _customGestureDict.Clear();
        }

        /// <summary>
        /// Key input goes to exactly one open handler, checked in the order key, gesture, thumb
        /// wheel. With no handler open, the input is ignored.
        /// </summary>
        public void ExternalKeyFeeder(int vkCode, bool shift, bool control, bool alt, bool win)
        {
            if (null != _keyOpts)
            {
                _keyOpts.ExternalKeyFeeder(vkCode, shift, control, alt, win);
            }
            else if (null != _gestureControl)
            {
                _gestureControl.ExternalKeyFeeder(vkCode, shift, control, alt, win);
            }
            else if (null != _thumbControl)
            {
                _thumbControl.ExternalKeyFeeder(vkCode, shift, control, alt, win);
            }
        }

        /// <summary>
        /// Escape first closes the more-settings panel if it is open.
        /// </summary>
        public KeyEventArgs ExternalKeyDown(KeyEventArgs e)
        {
            if (MoreSettingsCtl.IsMoreSettingsOpen && Key.Escape == e.Key)
            {
                MoreSettingsCtl.Close();
                e.Handled = true;
            }
            else if(null != _keyOpts && !_keyOpts.IsKeystrokeBoxFocused && Key.Escape == e.Key ||
                null != _gestureControl && !_gestureControl.IsKeystrokeBoxFocused && Key.Escape == e.Key)
            {
                // Escape closes an open key or gesture handler only when its keystroke box does
                // not have focus. Otherwise the key is left for that box to record.
                DeviceTabShade_MouseDown(this, null);
                e.Handled = true;
            }
            return e;
        }

        /// <summary>
        /// Marks that a manual update is running, so that SoftwareUpdates and ReturnFromModal
        /// respond to its results.
        /// </summary>
        public void ManualUpdateStarted()
        {
            _curUpdateType = UpdateTypes.ManualUpdateVideo;
        }

        /// <summary>
        /// Closes any open handler first, then starts both exit storyboards. It raises
        /// _isAnimatingOut so that the fade-out completion hides this view, and asks the core
        /// window for the device list.
        /// </summary>
        public void YourDevicesButton_Click(object sender, RoutedEventArgs e)
        {
            if (null != _activeKey)
            {
                DeviceTabShade_MouseDown(this, null);//tell TaskSelect to shut down
            }
            // For first on screen render or re-render
            Storyboard other = PresentationGrid.TryFindResource("TransitionToDevicesStoryboard") as Storyboard;
            if (null != other)
            {
                other.Begin();
            }
            // For every render after the startup
            other = FirstTabContent.TryFindResource("KeysGoOutStoryboard") as Storyboard;
            if (null != other)
            {
                other.Begin();
            }
            _isAnimatingOut = true;
            CoreWindow.ShowDeviceListView();
        }

        /// <summary>
        /// Same exit path as the devices button, but with the plain fade-out and without opening
        /// the device list.
        /// </summary>
        public void FadeAway()
        {
            if (null != _activeKey)
            {
                DeviceTabShade_MouseDown(this, null);//tell TaskSelect to shut down
            }
            Storyboard fadeOut = PresentationGrid.TryFindResource("FadeOutStoryboard") as Storyboard;
            if (null != fadeOut)
            {
                fadeOut.Begin();
            }
            fadeOut = FirstTabContent.TryFindResource("KeysGoOutStoryboard") as Storyboard;
            if (null != fadeOut)
            {
                fadeOut.Begin();
            }
            _isAnimatingOut = true;
        }

        /// <summary>
        /// Closes any open handler before the add-device modal is shown.
        /// </summary>
        public void AddDevice_Click(object sender, RoutedEventArgs e)
        {
            if (null != _activeKey)
            {
                DeviceTabShade_MouseDown(this, null);//tell TaskSelect to shut down
            }
            CoreWindow.ShowAddDeviceModal();
        }

        /// <summary>
        /// Called after an option changes, so the wheel-mode hint tracks the current override
        /// state.
        /// </summary>
        public void OptionChanged()
        {
            SetWheelModeHint();
        }

        /// <summary>
        /// Inserts or overwrites the entry for a gesture id. GestureButton_Click reads these
        /// entries with the key built from the button Tag plus 10000.
        /// </summary>
        public void UpdateCustomGestureInfo( int gestureId, CustomGestureInfo info )
        {
            if( _customGestureDict.ContainsKey( gestureId ) )
            {
                _customGestureDict[gestureId] = info;
            }
            else
            {
                _customGestureDict.Add( gestureId, info );
            }
        }

        public void ShortcutKeyUpdated()
        {
            
        }

        /// <summary>
        /// Forwards the host-info refresh to whichever key or gesture handler is open.
        /// </summary>
        public void DeviceHostInfoUpdate()
        {
            if( null != _keyOpts )
            {
                _keyOpts.TaskHostInfoUpdate();
            }            
            if( null != _gestureControl )
            {
                _gestureControl.TaskHostInfoUpdate();
            }

        }
        #region Unique UI
        /// <summary>
        /// At most one of these three handlers is open at a time. _activeKey is the toggle that
        /// opened it, and it is non-null exactly while a handler is shown.
        /// </summary>
        KeyHandlerOptionsControl _keyOpts;
        KeyFunctionPointerControl _keyPointer;
        ThumbwheelHandlerControl _thumbControl;
        GestureHandlerControl _gestureControl;
        /// <summary>
        /// _keyPointer is the hover callout, added at z-index 200 so it sits above a handler at
        /// 150.
        /// </summary>
        ToggleButton _activeKey;
        /// <summary>
        /// Feature id passed to the key and gesture handlers and to the hover pointers, and
        /// searched for control ids in SetWheelModeHint.
        /// </summary>
        ushort _reprogFeatureId = 0x1B04;
        /// <summary>
        /// Cleared by FadeIn. Until then AddedToView leaves the fade to the Loaded handler.
        /// </summary>
        bool _firstRender = true;

        /// <summary>
        /// A second click on any handler button while one is open only closes the open one.
        /// DeviceTabShade_MouseDown accepts a null event argument for this.
        /// </summary>
        private void ProgramControl_Click(object sender, RoutedEventArgs e)
        {
            if (null != _activeKey)
            {
                //Ugly, fake the mouse down event
                DeviceTabShade_MouseDown(sender, null);
                return;
            }
            // The handler loads its options in its constructor and reports failure through
            // IsError. In that case the toggle is unchecked and nothing is added to the page.
            _keyOpts = new KeyHandlerOptionsControl(this, sender as FrameworkElement, _reprogFeatureId);
            if (_keyOpts.IsError)
            {
                ((ToggleButton)sender).IsChecked = false;
                _keyOpts = null;
                return;
            }
            ClearKeyPointer();
            DisableAreas();
            //Add to visual tree, AFTER we've loaded the default options
            Canvas.SetZIndex(_keyOpts, 150);
            // After the hover pointer is removed and both this view and the core window are
            // disabled, the handler is placed above the tab content. The shade behind it catches
            // clicks outside it to close it.
            _activeKey = (ToggleButton)sender;
            //This actually unchecks it right away, because of the WaitCursor window
            _activeKey.IsChecked = true;
            _activeKey.IsEnabled = true;
            FirstTabContent.Children.Add(_keyOpts);
            //Manually fake IsChecked, we're done with the WaitCursor window
            DeviceTabShade.IsEnabled = true;
            DeviceTabShade.Visibility = System.Windows.Visibility.Visible;
            CoreWindow.DisableAreas();
        }

        private void GestureButton_Click(object sender, RoutedEventArgs e)
        {
            if (null != _activeKey)
            {
                DeviceTabShade_MouseDown(sender, null);
                return;
            }
            // A sender that is not a FrameworkElement, or has no string Tag, gets the key -1.
            FrameworkElement element = sender as FrameworkElement;
            string tag = null == element ? null : element.Tag as string;
            //Custom gesture info is keyed by control id + 10000
            int gestureKey = null == tag ? -1 : Extensions.TryParseHexStringToInt32(tag) + 10000;
            // For example, a Tag of "C4" parses as hex 196 and gives key 10196. If a saved state
            // exists for that key, the handler is built with it; otherwise it opens with its
            // defaults.
            if (_customGestureDict.ContainsKey(gestureKey))
            {
                _gestureControl = new GestureHandlerControl(this, sender as FrameworkElement, _reprogFeatureId, 0x6501, _customGestureDict[gestureKey]);
            }
            else
            {
                _gestureControl = new GestureHandlerControl(this, sender as FrameworkElement, _reprogFeatureId, 0x6501);
            }
            if (_gestureControl.IsError)
            {
                ((ToggleButton)sender).IsChecked = false;
                _gestureControl = null;
                return;
            }
            ClearKeyPointer();
            DisableAreas();
            Canvas.SetZIndex(_gestureControl, 150);
            _activeKey = (ToggleButton)sender;
            _activeKey.IsChecked = true;
            _activeKey.IsEnabled = true;
            FirstTabContent.Children.Add(_gestureControl);
            DeviceTabShade.IsEnabled = true;
            DeviceTabShade.Visibility = System.Windows.Visibility.Visible;
            CoreWindow.DisableAreas();
        }

        private void ThumbWheel_Click(object sender, RoutedEventArgs e)
        {
            if (null != _activeKey)
            {
                DeviceTabShade_MouseDown(sender, null);
                return;
            }
            // The thumb handler receives _hasGlobalThumbInversion, which ResetFeatureOptions sets
            // when the thumb-wheel feature has gesture 45.
            _thumbControl = new ThumbwheelHandlerControl(this, sender as FrameworkElement, 0x6501, _hasGlobalThumbInversion);
            if (_thumbControl.IsError)
            {
                ((ToggleButton)sender).IsChecked = false;
                _thumbControl = null;
                return;
            }
            ClearKeyPointer();
            DisableAreas();
            Canvas.SetZIndex(_thumbControl, 150);
            _activeKey = (ToggleButton)sender;
            _activeKey.IsChecked = true;
            _activeKey.IsEnabled = true;
            FirstTabContent.Children.Add(_thumbControl);
            DeviceTabShade.IsEnabled = true;
            DeviceTabShade.Visibility = System.Windows.Visibility.Visible;
            CoreWindow.DisableAreas();
        }
        #endregion

        #endregion
        #endregion

        #region Internal members
        private TimeSpan _lastMediaDuration = TimeSpan.Zero;
        private TimeSpan _lastMediaPosition = TimeSpan.Zero;
        // Scale all images
        private double _imageScale2 = 1.00;
        /// <summary>
        /// Each scale replaces 1.00 only through LoadImages.
        /// </summary>
        private double _imageScale3 = 1.00;
        private double _imageScale4 = 1.00;
        private double _imageScale7 = 1.00;

        //dictionary to record custom gesture switch states.
        private Dictionary<int, CustomGestureInfo> _customGestureDict = new Dictionary<int, CustomGestureInfo>();

        /// <summary>
        /// DataContext is this control, so the XAML binds to its own properties. The Loaded handler
        /// is attached before InitializeComponent.
        /// </summary>
        public Device6b012View()
        {
            DataContext = this;
            AddHandler(Control.LoadedEvent, new RoutedEventHandler(Device6b012View_Loaded));

            InitializeComponent();
            // Load regional images
            int geoId = RegionHelper.GetUserGeoId();
            // The region string chooses the merged resource dictionary and the resource keys that
            // LoadImages reads for the device images.
            string region = 45 == geoId ? "China" : 122 == geoId ? "Japan" : "Other";

            string asmName = this.GetType().Assembly.GetName().Name;
            string localsrc = string.Format("pack://application:,,,/{0};component/Resources/Regions/{1}.xaml", asmName, region);

            ResourceDictionary dict = new ResourceDictionary();
            try
            {
                // If the regional dictionary cannot be loaded, the error is swallowed and the view
                // continues. Device images that only that dictionary defines then resolve to null.
                dict.Source = new Uri(localsrc, UriKind.Absolute);
                Resources.MergedDictionaries.Add(dict);
            }
            catch { }

            // Runs after the regional dictionary is merged, so TryFindResource can find keys from
            // either source.
            LoadImages(region);

            DependencyPropertyDescriptor dpd = DependencyPropertyDescriptor.FromProperty(PS_CurValueProperty, typeof(Device6b012View));
            if (dpd != null)
            {
                // AddValueChanged fires on every change of PS_CurValue, whether from binding or
                // from code.
                dpd.AddValueChanged(this, delegate
                {
                    // This helps us delay the save FeatureSettingsChanged message so we don't flood the pipe while we're sliding.
                    ResetPointerSpeedChangeTimer();
                  
                });
            }
        }

        /// <summary>
        /// Calls the parameterless constructor first, so the XAML parts exist before CoreWindow and
        /// the connectivity icon are set.
        /// </summary>
        public Device6b012View(ICoreUI parent, uint devId) : this()
        {
            CoreWindow = parent;
            ConnectStatus.Background = CoreWindow.Actual.GetConnectivityIconBrush(devId);
            ConnectStatusTooltip.Content = CoreWindow.Actual.GetConnectivityIconTooltip(devId);
            // Delegate BeginInvoke runs LoadDeviceModelAsync on a thread-pool thread, so building
            // the view model does not block the UI thread.
            MainWindow.LoadDeviceModelDelegate del = new MainWindow.LoadDeviceModelDelegate(LoadDeviceModelAsync);
            del.BeginInvoke(parent.Actual, devId, null, null);
            // Marks the video part done right away, which may finish loading if the images are
            // already in.
            LoadVideo();
        }

        /// <summary>
        /// The handler may run twice: once as the real Loaded event and once replayed by
        /// CheckLoadingCompleted with null arguments.
        /// </summary>
        void Device6b012View_Loaded(object sender, RoutedEventArgs e)
        {
            // If not all loading is done, the focus and fade-in are deferred until
            // CheckLoadingCompleted completes them.
            if (!_isAllLoadingComplete)
            {
                _isWaitingForLoad = true;
                return;
            }
            FirstTabItem.Focus();
            Keyboard.Focus(FirstTabItem);
            if (_wasFromDeviceSelect)
            {
                // Coming from the device list, the presentation grid starts with a left margin of
                // 1000 before the transition storyboard runs.
                PresentationGrid.Margin = new Thickness(1000, 0, 0, 0);
            }
            // FadeIn is queued at Loaded priority rather than called directly, so it runs after
            // the current work on the dispatcher queue.
            Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Loaded, new MainWindow.SimpleBooleanDelegate(FadeIn), _wasFromDeviceSelect);
            //Set more settings ctl device type - internal filtering determines which feature controls get shown
            MoreSettingsCtl.SetDeviceType(FenleRix.IPC.Types.DeviceType.Mouse);
        }

        DeviceViewModel _viewModel;

        /// <summary>
        /// Reads the device image list, looking first in the shared local data folder and then in
        /// the installed support folder. It stores each image as a resource under its key plus
        /// "Image" and as a brush under its key plus "Brush", then picks the regional device
        /// pictures.
        /// </summary>
        void LoadImages(string region)
        {
            const string imgdata = "imgdata";

            string localsrc = SpecialFolder.GetFolderPath(SpecialFolder.SpecialFolderId.LocalDataCommon);
            string execpath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            // For example, a local data path of C:\Data gives C:\Data\6b012.
            string localPath = string.Format(@"{0}\{1:x4}", localsrc, DeviceId);
            //User can't write here, so don't even bother checking!
            string packedPath = string.Format(@"{0}\..\..\..\..\..\Support_Files\devices\{1:x4}", execpath, DeviceId);
            // The same two folders are passed to the model factory, in the same order used for the
            // image files. A null result skips all per-image work, but the regional lookups below
            // still run.
            Models.Device.ImgData.ImgData data = ModelFactory<Models.Device.ImgData.ImgData>.CreateModel(imgdata, new string[] { localPath, packedPath });

            if (null != data)
            {
                Dictionary<string, BitmapImage> cachedImgs = new Dictionary<string, BitmapImage>();
                // A scale is used only if it lies between 0.5 and 1.0; otherwise the global value
                // is used instead, which itself falls back to 1.00. With ImgScale 0.8 and
                // ImgScale2 1.2, _imageScale2 becomes 0.8. With ImgScale 0.3 and ImgScale3 0.7,
                // the global value is 1.00 and _imageScale3 is 0.7.
                double globalScaleValue = data.ImgScale >= 0.5 && data.ImgScale <= 1.0 ? data.ImgScale : 1.00;
                _imageScale2 = data.ImgScale2 >= 0.5 && data.ImgScale2 <= 1.0 ? data.ImgScale2 : globalScaleValue;
                _imageScale3 = data.ImgScale3 >= 0.5 && data.ImgScale3 <= 1.0 ? data.ImgScale3 : globalScaleValue;
                _imageScale4 = data.ImgScale4 >= 0.5 && data.ImgScale4 <= 1.0 ? data.ImgScale4 : globalScaleValue;
                _imageScale7 = data.ImgScale7 >= 0.5 && data.ImgScale7 <= 1.0 ? data.ImgScale7 : globalScaleValue;
                foreach (Models.Device.ImgData.ImageRef iRef in data.ImageRefs)
                {
                    bool foundImage = false;
                    BitmapImage refImg = new BitmapImage();
                    // Entries that share a file name reuse one BitmapImage, so each file is
                    // decoded only once.
                    if (cachedImgs.Keys.Contains(iRef.Filename))
                    {
                        refImg = cachedImgs[iRef.Filename];
                        foundImage = true;
                    }
                    else
                    {
                        // The local path wins if the file exists in both places. If it is in
                        // neither, the entry gets null resources.
                        string imgFile = File.Exists(localPath + @"\" + iRef.Filename) ? localPath + @"\" + iRef.Filename :
                            File.Exists(packedPath + @"\" + iRef.Filename) ? packedPath + @"\" + iRef.Filename : null;
                        foundImage = null != imgFile;
                        if (foundImage)
                        {
                            //Can throw file not found exception if our device paths are ever messed up, yet we're looking for a different image, which IS available under the programdata (user-writable) path.
                            try
                            {
                                refImg.BeginInit();
                                refImg.CacheOption = BitmapCacheOption.OnLoad;
                                refImg.UriSource = new Uri(imgFile);
                                refImg.EndInit();
                                cachedImgs.Add(iRef.Filename, refImg);
                            }
                            catch
                            {
                                // A decode or path failure is treated as a missing image, and the
                                // file is not cached.
                                foundImage = false;
                            }
                        }
                    }
                    if (foundImage)
                    {
                        this.Resources.Add(iRef.Key + "Image", refImg);
                        ImageBrush refBrush = new ImageBrush(refImg);
                        this.Resources.Add(iRef.Key + "Brush", refBrush);
                    }
                    else
                    {
                        //The Picture control uses this brush unconditionally
                        this.Resources.Add(iRef.Key + "Image", null);
                        this.Resources.Add(iRef.Key + "Brush", null);
                    }
                }
                // Notifies bindings that read the logo property.
                OnPropertyChanged("DeviceLogoImageSource");
            }
            // These keys come from the image data or the regional dictionary, for example
            // 6b012MouseChinaImage when the region is China. A missing key gives a null image, and
            // the resource is still added under the fixed name.
            _devImg = (BitmapImage)TryFindResource("6b012Mouse" + region + "Image");
            OnPropertyChanged("DeviceImage");
            OnPropertyChanged("DeviceImageBrush");
            this.Resources.Add("DeviceImage", _devImg);
            
            _devSideViewImg = (BitmapImage)TryFindResource("6b012SideView" + region + "Image");
            OnPropertyChanged("DeviceSideViewImage");
            OnPropertyChanged("DeviceSideViewImageBrush");
            this.Resources.Add("SideViewImage", _devSideViewImg);

            _devShadowImg = (BitmapImage)TryFindResource("6b012MouseShadow" + region + "Image");
            OnPropertyChanged("DeviceShadowImage");
            this.Resources.Add("DeviceShadowImage", _devShadowImg);

            _devSideViewShadowImg = (BitmapImage)TryFindResource("6b012SideViewShadow" + region + "Image");
            OnPropertyChanged("DeviceSideViewShadowImage");
            this.Resources.Add("SideViewShadowImage", _devSideViewShadowImg);
            // Images are in, so this may be the last of the three loading parts.
            _isImageLoadComplete = true;
            CheckLoadingCompleted();
        }

        /// <summary>
        /// Runs on a worker thread. The finished model goes back to the parent's dispatcher at Send
        /// priority, which is the highest, together with the device id.
        /// </summary>
        void LoadDeviceModelAsync(MainWindow parent, uint devId)
        {//Pull out of LoadDeviceModel, so it can run async
            DeviceViewModel data = new DeviceViewModel(DeviceId);
            parent.Actual.Dispatcher.BeginInvoke(new MainWindow.LoadDeviceModelCompletedDelegate(parent.Actual.LoadDeviceModelCompleted), DispatcherPriority.Send, data, devId);
        }

        private BitmapImage _devImg;
        private BitmapImage _devShadowImg;
        private BitmapImage _devSideViewImg;
        private BitmapImage _devSideViewShadowImg;

        /// <summary>
        /// Starts the page entry and the keys entry storyboards. Clearing _firstRender lets
        /// AddedToView run the fade directly from then on.
        /// </summary>
        void FadeIn(bool fromDevSel)
        {
            // The slide-in from the device list is used when coming from device selection;
            // otherwise a plain fade-in.
            Storyboard fadeIn = PresentationGrid.TryFindResource(fromDevSel ? "TransitionFromDevicesStoryboard" : "FadeInStoryboard") as Storyboard;
            if (null != fadeIn)
            {
                fadeIn.Begin();
            }
            fadeIn = FirstTabContent.TryFindResource("KeysComeInStoryboard") as Storyboard;
            if (null != fadeIn)
            {
                fadeIn.Begin();
            }
            _firstRender = false;
        }

        /// <summary>
        /// Rebuilds both option lists from DeviceModel.Device.Features, in three fixed passes, so
        /// the on-screen order does not depend on the feature order. PointClickOptions holds
        /// pointer speed, then smooth scroll and scroll direction, then thumb wheel.
        /// AdditionalOptions holds the SmartShift enable switch, then the threshold slider, then
        /// the default wheel mode.
        /// </summary>
        void ResetFeatureOptions()
        {
            OsVersionHelper.getDoubleOsVersion();

            //If we haven't been init'ed, bail
            if (null == DeviceModel.Device)
            {
                // Returns before touching the lists, so the old options stay in place while the
                // model has no device.
                return;
            }

            //Clear inits and unload any events
            if (null != PointClickOptions)
            {
                // Each old option gets CleanUp before the list is cleared. New collections are
                // then assigned, so bindings receive a new instance.
                foreach (IGestureOption opt in PointClickOptions)
                {
                    opt.CleanUp();
                }
                PointClickOptions.Clear();
            }
            PointClickOptions = new ObservableCollection<IGestureOption>();
            if (null != AdditionalOptions)
            {
                foreach (IGestureOption opt in AdditionalOptions)
                {
                    opt.CleanUp();
                }
                AdditionalOptions.Clear();
            }
            AdditionalOptions = new ObservableCollection<IGestureOption>();
            //Mouse Specific
            //Pointer Speed
            foreach (Models.Device.Features.Feature feature in DeviceModel.Device.Features)
            {
                // Each feature with id 0x2201 becomes one pointer-speed slider fed by a condensed
                // parameter list.
                if (0x2201 == feature.FeatureId)
                {
                    // The list starts with condensed=1. For each sensor parameter it then gets
                    // name=sensor, value=the sensor value, and the renamed DPI attributes.
                    List<Models.Device.Features.Parameter> pointSpeed = new List<Models.Device.Features.Parameter>();
                    Models.Device.Features.Parameter param = new FenleRix.Models.Device.Features.Parameter();
                    param.Name = "condensed";
                    param.Value = "1";
                    pointSpeed.Add(param);
                    //need num of sensor, and all the options as params
                    foreach (Models.Device.Features.Parameter parameter in feature.Parameters)
                    {
                        if (parameter.Name.Equals("sensor"))//maps to CID
                        {
                            param = new FenleRix.Models.Device.Features.Parameter();
                            param.Name = "name";
                            param.Value = parameter.Name;
                            pointSpeed.Add(param);
                            param = new FenleRix.Models.Device.Features.Parameter();
                            param.Name = "value";
                            param.Value = parameter.Value;
                            pointSpeed.Add(param);
                            foreach (System.Xml.XmlAttribute attr in parameter.OptionalAttributes)
                            {
                                // Only five attribute names are kept, and they are renamed. For
                                // example, minDPI=200, maxDPI=4000 and foo=1 give min=200 and
                                // max=4000, and foo is dropped.
                                string name = attr.Name.Equals("minDPI") ? "min" : attr.Name.Equals("maxDPI") ? "max" : attr.Name.Equals("cur") ? "cur" : attr.Name.Equals("stepDPI") ? "step" : attr.Name.Equals("defaultDPI") ? "def" : null;
                                if (!string.IsNullOrEmpty(name))
                                {
                                    param = new FenleRix.Models.Device.Features.Parameter();
                                    param.Name = name;
                                    param.Value = attr.Value;
                                    pointSpeed.Add(param);
                                }
                            }
                        }
                    }
                    // Hints are turned off for this slider.
                    ParamOptionSlider slider = new ParamOptionSlider(this, feature.FeatureId, GetResString("MouseFeatures:PointerSpeed"), pointSpeed);
                    slider.IsShowingHints = false;
                    PointClickOptions.Add(slider);
                }
            }
            //Smooth scrolling and scroll direction for the scroll wheel
            foreach (Models.Device.Features.Feature feature in DeviceModel.Device.Features)
            {
                if (0x2121 == feature.FeatureId)
                {
                    foreach (Models.Device.Features.Parameter parameter in feature.Parameters)
                    {
                        // Parameter names are matched case-insensitively. Divert maps Enabled to 1
                        // and Disabled to 0, while natural scroll direction maps Traditional to 0
                        // and Inverted to 1.
                        if (parameter.Name.Equals("divert", StringComparison.InvariantCultureIgnoreCase))
                        {
                            ParamOptionSelect ps = new ParamOptionSelect(this, feature.FeatureId, parameter, GetResString("MouseFeatures:SmoothScroll"),
                                new List<string> { GetResString("MouseFeatures:Enabled"), GetResString("MouseFeatures:Disabled") },
                                new List<string> { "1", "0" });
                            ps.IsHilightable = false;
                            PointClickOptions.Add(ps);
                        }else if (parameter.Name.Equals("naturalScrollDirection", StringComparison.InvariantCultureIgnoreCase))
                        {
                            ParamOptionSelect ps = new ParamOptionSelect(this, feature.FeatureId, parameter, GetResString("MouseFeatures:ScrollDirection"),
                                new List<string> { GetResString("MouseFeatures:Traditional"), GetResString("MouseFeatures:Inverted") },
                                new List<string> { "0", "1" });
                            ps.IsHilightable = false;
                            PointClickOptions.Add(ps);
                        }
                    }
                }
            }
            //Smartshift
            foreach (Models.Device.Features.Feature feature in DeviceModel.Device.Features)
            {
                // The three passes below add, for feature 0x2110, all enable selects, then all
                // threshold sliders, then all wheel-mode selects.
                if (0x2110 == feature.FeatureId)
                {
                    foreach (Models.Device.Features.Parameter parameter in feature.Parameters)
                    {
                        if (parameter.Name.Equals("enable", StringComparison.InvariantCultureIgnoreCase))
                        {//Enable/Disable SmartShift
                            ParamOptionSelect ps = new ParamOptionSelect(this, feature.FeatureId, parameter, GetResString("MouseFeatures:SmartShift"),
                                new List<string> { GetResString("MouseFeatures:Enabled"), GetResString("MouseFeatures:Disabled") },
                                new List<string> { "1", "0" });
                            ps.IsHilightable = false;
                            AdditionalOptions.Add(ps);
                        }
                    }
                    foreach (Models.Device.Features.Parameter parameter in feature.Parameters)
                    {
                        if (parameter.Name.Equals("cur", StringComparison.InvariantCultureIgnoreCase))
                        {//Sensitivity slider
                            // Each cur parameter creates a slider, and every slider receives the
                            // full parameter list of the feature.
                            ParamOptionSlider ps = new ParamOptionSlider(this, feature.FeatureId, GetResString("MouseFeatures:SmartShiftThreshold"), feature.Parameters);
                            AdditionalOptions.Add(ps);
                        }
                    }
                    foreach (Models.Device.Features.Parameter parameter in feature.Parameters)
                    {
                        if (parameter.Name.Equals("mode", StringComparison.InvariantCultureIgnoreCase))
                        {//Default wheel mode
                            // Ratchet is stored as 0 and freespin as 1. SetWheelModeHint later
                            // finds this select by its parameter name, mode.
                            ParamOptionSelect ps = new ParamOptionSelect(this, feature.FeatureId, parameter, GetResString("MouseFeatures:DefaultWheelMode"),
                                new List<string> { GetResString("MouseFeatures:Ratchet"), GetResString("MouseFeatures:Freespin") },
                                new List<string> { "0", "1" });
                            ps.IsHilightable = false;
                            AdditionalOptions.Add(ps);
                        }
                    }
                }
            }
            //Thumb Wheel
            foreach (Models.Device.Features.Feature feature in DeviceModel.Device.Features)
            {
                if (0x6501 == feature.FeatureId)
                {
                    foreach (Models.Device.Gestures.Gesture gesture in feature.Gestures)
                    {
                        // Only the first gesture 45 is used. Finding it also sets the flag passed
                        // to the thumb handler.
                        if (45 == gesture.Id)
                        {//Horizontal Scroll Direction (only for horizontal)
                            _hasGlobalThumbInversion = true;
                            GestureOptionSelect ps = new GestureOptionSelect(this, gesture, GetResString("MouseFeatures:HorScroll"),
                                new List<int> { 3, 4 },
                                new List<string> { GetResString("MouseFeatures:Default"), GetResString("MouseFeatures:Inverted") },
                                new List<bool> { false, true });
                            ps.IsHilightable = false;
                            PointClickOptions.Add(ps);
                            break;
                        }
                    }
                    foreach (Models.Device.Gestures.Gesture gesture in feature.Gestures)
                    {
                        if (46 == gesture.Id)
                        {//Thumbwheel Sensitivity slider
                            // Only the first gesture 46 becomes a sensitivity slider.
                            GestureOptionSlider ps = new GestureOptionSlider(this, gesture, GestureSliderDataSource.Direction, false);
                            PointClickOptions.Add(ps);
                            break;
                        }
                    }
                }
            }
            
            // Runs last so the wheel-mode select just added gets its hint text.
            SetWheelModeHint();
        }

        /// <summary>
        /// Chooses the off hint for every wheel-mode select when either override is present, and
        /// the on hint otherwise.
        /// </summary>
        void SetWheelModeHint()
        {
            if (null == DeviceModel.Device.Features || null == AdditionalOptions)
            {
                return;
            }
            //Check Hires and gen1 scrolling divert states to see if they should display SmartShift or Scroll override
            bool hasHiresOverride = false;
            foreach (Models.Device.Features.Feature feature in DeviceModel.Device.Features)
            {
                // The hi-res override counts if any control id of the reprogramming feature is
                // assigned task 157.
                if (_reprogFeatureId == feature.FeatureId)
                {
                    foreach (Models.Device.Features.ControlId cid in feature.ControlIds)
                    {
                        if (157 == cid.Task.TaskId)
                        {//157 is hires scroll
                            hasHiresOverride = true;
                        }
                    }
                }
            }
            {
                bool hasGen1Override = false;
                // If several enable parameters exist, the last one decides, and only the exact
                // value "1" counts as on.
                foreach (Models.Device.Features.Feature feature in DeviceModel.Device.Features)
                {
                    if (0x2110 == feature.FeatureId)
                    {
                        foreach (Models.Device.Features.Parameter parameter in feature.Parameters)
                        {
                            if (parameter.Name.Equals("enable", StringComparison.InvariantCultureIgnoreCase))
                            {
                                hasGen1Override = parameter.Value.Equals("1");
                            }
                        }
                    }
                }
                foreach (IGestureOption opt in AdditionalOptions)
                {
                    // Only selects bound to the parameter named exactly mode get the hint.
                    if (opt is ParamOptionSelect && (opt as ParamOptionSelect).ParamName.Equals("mode"))
                    {
                        (opt as ParamOptionSelect).TextHint = GetResString(hasHiresOverride || hasGen1Override ? "MouseFeatures:SmartShiftHintOff" : "MouseFeatures:SmartShiftHintOn");
                    }
                }
            }
        }

        /// <summary>
        /// The video part completes at once, so this step never delays loading.
        /// </summary>
        void LoadVideo()
        {
            _isVideoLoadComplete = true;
            CheckLoadingCompleted();
        }

        void LoadVideoAsync(MainWindow parent, ushort devId)
        {
        }

        void LoadVideoCompleted()
        {
        }
        #endregion
        #region Animation Work
        void FadeIn_Completed(object sender, EventArgs e)
        {
        }
        /// <summary>
        /// Runs when a fade-out finishes. It hands off to the core window only while
        /// _isAnimatingOut is still set, and then clears the flag.
        /// </summary>
        void FadeOut_Completed(object sender, EventArgs e)
        {
            if (!_isAnimatingOut)
            {
                return;//IF a FadeOut cancels a FadeIn, we don't delegate to the UI to transition us
            }
            CoreWindow.HideDeviceView();
            _isAnimatingOut = false;
        }
        #endregion
        #region Completion Handling
        /// <summary>
        /// Only the change from not-loaded to loaded triggers the replay and the core-window call,
        /// so repeated calls after full load do nothing extra. For example, if images and video are
        /// done and SetDeviceModel arrives, the flags go from false to true and this fires once. A
        /// later SetDeviceModel finds the state already true and skips it.
        /// </summary>
        bool CheckLoadingCompleted()
        {
            bool initialState = _isAllLoadingComplete;
            _isAllLoadingComplete = _isModelLoadComplete && _isImageLoadComplete && _isVideoLoadComplete;
            if (!initialState && _isAllLoadingComplete)
            {
                // The deferred Loaded handler is replayed before the flag is cleared. That handler
                // then sees all loading complete and proceeds.
                if (_isWaitingForLoad)
                {
                    Device6b012View_Loaded(this, null);//simulated, since no double postings allowed!
                    _isWaitingForLoad = false;
                }
                CoreWindow.DeviceFullLoadComplete(DeviceId);
                MoreSettingsCtl.Reset();//hide fw version if we're reloaded (device switch)
            }
            return _isAllLoadingComplete;
        }
        #endregion

        #region Handler Completion
        private DispatcherTimer _pointerSpeedChangeTimer;
        //Called by stuff seeing events from keyboard as well as OS events from mouse (i.e. on mouseup)
        protected void ResetPointerSpeedChangeTimer()
        {
            // Created lazily on the first pointer-speed change, with a 300 ms interval.
            if (null == _pointerSpeedChangeTimer)
            {
                _pointerSpeedChangeTimer = new DispatcherTimer();
                _pointerSpeedChangeTimer.Tick += new EventHandler(PointerSpeedChangeTimer_Tick);
                _pointerSpeedChangeTimer.Interval = TimeSpan.FromMilliseconds(300);
            }
            // Restarting the timer on each change means saving happens only after 300 ms without
            // changes. For example, slider steps every 100 ms for one second cause one save, about
            // 300 ms after the last step.
            if (_pointerSpeedChangeTimer.IsEnabled)
            {
                _pointerSpeedChangeTimer.Stop();
                _pointerSpeedChangeTimer.Start();
            }
            else
            {
                _pointerSpeedChangeTimer.Start();
            }
        }

        /// <summary>
        /// Copies PS_CurValue into the cur parameter of feature 0x2205, writes the device to disk
        /// and sends one change message. The timer is then stopped, so one burst gives one save.
        /// </summary>
        private void PointerSpeedChangeTimer_Tick(object sender, EventArgs e)
        {
            foreach (Models.Device.Features.Feature feature in DeviceModel.Device.Features)
            {
                if (0x2205 == feature.FeatureId)
                {
                    foreach (Models.Device.Features.Parameter parameter in feature.Parameters)
                    {
                        if (parameter.Name.Equals("cur"))
                        {
                            // The value is stored as the decimal text of PS_CurValue.
                            parameter.Value = PS_CurValue.ToString();
                            break;//not nec.
                        }
                    }
                    break;//not nec.
                }
            }
            Models.Device.DeviceFactory.SerializeDevice(DeviceModel.Device);
            // The last argument is 0 for this message.
            PostToMgr.SendFeatureSettingsChange(DeviceId, 0x2205, 0);
            _pointerSpeedChangeTimer.Stop();
            _pointerSpeedChangeTimer.IsEnabled = false;
        }

        #endregion
        /// <summary>
        /// Nested controls also raise SelectionChanged. Only events whose source is a ListBox or
        /// ComboBox are handled.
        /// </summary>
        private void PointClickOptionsList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            //This gets in the way of the item select handler
            if (!(e.Source is ListBox) && !(e.Source is ComboBox))
            {
                return;
            }
            //Don't reflow the video on initial load
            if (!_hasPointClickOptionsChanged)
            {
                // The first handled event is swallowed and only sets the flag. Every later one
                // calls UpdateVideoPlayback.
                _hasPointClickOptionsChanged = true;
                return;
            }
            UpdateVideoPlayback();//Optional options need to reflow the video (taller)
        }

        private void PointClickOptionsList_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            UpdateVideoPlayback();//TabHeader uses this method to bind ListBoxes to hide
        }

        /// <summary>
        /// Looks up the key in the core window's resources. It returns null if the key is missing
        /// or the value is not a string.
        /// </summary>
        private string GetResString(string key)
        {
            return CoreWindow.Actual.TryFindResource(key) as string;
        }

        #region Handler Events
        
        /// <summary>
        /// Stored by AddedToView. The Loaded handler reads it to choose the grid offset and the
        /// fade.
        /// </summary>
        private bool _wasFromDeviceSelect;
        private bool _hasGlobalThumbInversion;
        /// <summary>
        /// Set just before IsChecked is changed in code, when that change will raise Changed.
        /// SwapLeftRight_Changed clears it and skips the toggle once.
        /// </summary>
        private bool _isGlobalSwapUpdating;//Avoid update loop for this control

        /// <summary>
        /// Called by the shade itself and, with a null event, by many other paths that need open
        /// handlers closed. It only asks each open handler to end; removing them from the page and
        /// re-enabling input is done in TaskSelectKilled.
        /// </summary>
        private void DeviceTabShade_MouseDown(object sender, MouseButtonEventArgs e)
        {
            //Handlers always save and kill themselves
            if (null != _keyOpts)
            {
                // Only the key handler saves before it ends.
                _keyOpts.Save();
                _keyOpts.Kill();
            }
            if (null != _gestureControl)
            {
                _gestureControl.Kill();
            }
            if (null != _thumbControl)
            {
                _thumbControl.Kill();
            }
            SetWheelModeHint();//possibly closing scrolling settings, update hint
            // With a null event there is nothing to mark as handled.
            if (null != e)
            {
                e.Handled = true;
            }
        }

        /// <summary>
        /// Undoes what the handler click methods set up. It hides the shade, re-enables the core
        /// window and this view, unchecks the active toggle, and removes whichever handlers exist
        /// from the tab content.
        /// </summary>
        public void TaskSelectKilled()
        {
            DeviceTabShade.Visibility = System.Windows.Visibility.Hidden;
            CoreWindow.EnableAreas();
            EnableAreas();
            if (null != _activeKey)
            {
                _activeKey.ForceBlur();//deactivated state isn't taking, do it manually (check after removing overlay)
                _activeKey.IsChecked = false;
            }
            // _activeKey is cleared whether or not it was set, so the next handler click opens a
            // new handler.
            _activeKey = null;
            if (null != _keyOpts)
            {
                FirstTabContent.Children.Remove(_keyOpts);
                _keyOpts = null;
            }
            if (null != _gestureControl)
            {
                FirstTabContent.Children.Remove(_gestureControl);
                _gestureControl = null;
            }
            if (null != _thumbControl)
            {
                FirstTabContent.Children.Remove(_thumbControl);
                _thumbControl = null;
            }
        }
        private void DeviceTab_Changed(object sender, SelectionChangedEventArgs e)
        {
            // Bubbled SelectionChanged events from lists inside the tabs are ignored.
            if (e.Source is TabControl)
            {
                if (null != _activeKey)
                {
                    DeviceTabShade_MouseDown(sender, null);
                }
                // Selecting the first tab slides left; any other selection, or several added
                // items, slides right.
                Storyboard other = PresentationGrid.TryFindResource(e.AddedItems.Count == 1 && e.AddedItems[0] == FirstTabItem ? "SlideLeftStoryboard" : "SlideRightStoryboard") as Storyboard;
                if (null != other)
                {
                    other.Begin();
                }
                if (1 == e.AddedItems.Count && e.AddedItems[0] is TabItem)
                {
                    // Each TabItem's Tag names an element in the presentation grid. The new one
                    // fades in and the old one fades out, when the element and its storyboard
                    // exist.
                    string newItemName = (e.AddedItems[0] as TabItem).Tag.ToString();
                    FrameworkElement element = PresentationGrid.FindName(newItemName) as FrameworkElement;
                    if (null != element)
                    {
                        other = element.TryFindResource("FadeInStoryboard") as Storyboard;
                        if (null != other)
                        {
                            other.Begin();
                        }
                    }
                }
                if (1 == e.RemovedItems.Count && e.RemovedItems[0] is TabItem)
                {
                    string oldItemName = (e.RemovedItems[0] as TabItem).Tag.ToString();
                    FrameworkElement element = PresentationGrid.FindName(oldItemName) as FrameworkElement;
                    if (null != element)
                    {
                        other = element.TryFindResource("FadeOutStoryboard") as Storyboard;
                        if (null != other)
                        {
                            other.Begin();
                        }
                    }
                }
            }
        }

        
        #endregion

        #region Zoom Helpers
        /// <summary>
        /// Shows a hover callout for the button under the mouse, built from the reprogramming
        /// feature, above any open handler.
        /// </summary>
        private void ZoomButton_MouseEnter(object sender, MouseEventArgs e)
        {
            _keyPointer = new KeyFunctionPointerControl(this, sender as FrameworkElement, _reprogFeatureId);
            Canvas.SetZIndex(_keyPointer, 200);
            FirstTabContent.Children.Add(_keyPointer);
        }
        private void ZoomButton_MouseLeave(object sender, MouseEventArgs e)
        {
            ClearKeyPointer();
        }
#region Gestures
        private void ThumbButton_MouseEnter(object sender, MouseEventArgs e)
        {
            // The thumb button uses feature 0x6501 and the hi-res vertical scroll pointer type.
            _keyPointer = new KeyFunctionPointerControl(this, sender as FrameworkElement, 0x6501, PointerType.Hiresvscroll);
            Canvas.SetZIndex(_keyPointer, 200);
            FirstTabContent.Children.Add(_keyPointer);
        }
        /// <summary>
        /// Removes the callout from the page, lets it clean up, and forgets it. It does nothing
        /// when no callout exists.
        /// </summary>
        private void ClearKeyPointer()
        {
            if (null != _keyPointer)
            {
                FirstTabContent.Children.Remove(_keyPointer);
                _keyPointer.CleanUp();
                _keyPointer = null;
            }
        }
        #endregion
#endregion

        #region More Settings
        private void MoreButton_Click(object sender, RoutedEventArgs e)
        {
            MoreSettingsCtl.Open();
        }

        private void RestoreButton_Click(object sender, RoutedEventArgs e)
        {
            // Only shows the confirmation prompt. RestoreDefaults is not called here.
            ShowModal(ModalTypes.RestoreDefaultsPrompt, TryFindResource("Modal:RestoreDefaultsWarning") as string);
        }

        private void SwapLeftRight_Changed(object sender, RoutedEventArgs e)
        {
            //Ignore update initiated checkchanged
            if (_isGlobalSwapUpdating)
            {
                // One programmatic check change is swallowed and the flag is reset, so the next
                // user click toggles as usual.
                _isGlobalSwapUpdating = false;
                return;
            }
            CoreWindow.Actual.ToggleGlobalButtonSwapState();
        }

        /// <summary>
        /// A mouse press toggles the global swap directly, without going through the checkbox
        /// state.
        /// </summary>
        private void SwapLeftRight_MouseDown(object sender, MouseButtonEventArgs e)
        {
            CoreWindow.Actual.ToggleGlobalButtonSwapState();
        }
        #endregion // More Settings

        #region Firmware Settings
        /// <summary>
        /// Writes the checkbox state into the feature 0x2130 parameter named by the checkbox Tag.
        /// For each matching parameter it saves the device and sends the change with 1 for checked
        /// and 0 for unchecked.
        /// </summary>
        private void ScrollOption_Changed(object sender, RoutedEventArgs e)
        {
            CheckBox box = sender as CheckBox;
            if (null != box)
            {
                string paramName = box.Tag.ToString();
                // A checked box stores "1", an unchecked one "0".
                string value = box.IsChecked.Value ? "1" : "0";
                //Device settings init
                foreach (Models.Device.Features.Feature feature in DeviceModel.Device.Features)
                {
                    switch (feature.FeatureId)
                    {//Feature Build rules
                        case 0x2130:
                            {
                                foreach (Models.Device.Features.Parameter parameter in feature.Parameters)
                                {
                                    if (parameter.Name.Equals(paramName))
                                    {
                                        parameter.Value = value;
                                        Models.Device.DeviceFactory.SerializeDevice(DeviceModel.Device);
                                        PostToMgr.SendFeatureSettingsChange(DeviceId, 0x2130, (ushort)(box.IsChecked.Value ? 1 : 0));
                                    }
                                }
                                break;
                            }

                        default:
                            break;
                    }
                }
            }
        }
        #endregion
        #region Uninitializable
        private void VideoDownload_Click(object sender, RoutedEventArgs e)
        {
            // Marks a video download so that its later Download result resets the update type in
            // SoftwareUpdates.
            _curUpdateType = UpdateTypes.VideoDownload;
            LoadVideo();
        }

        private void HyperlinkButton_Click(object sender, RoutedEventArgs e)
        {
            HyperlinkButtonClickHelper.ProcessClick(sender);
        }

        private void SmartShiftLearnMoreButton_Click(object sender, RoutedEventArgs e)
        {
            CoreWindow.Actual.OpenGenericHelpPage("smartshift");
        }

        private void VideoPlayer_MediaOpened(object sender, RoutedEventArgs e)
        {
            UpdateVideoPlayback();
        }

        public void StopVideo()
        {
        }

        public void UpdateVideoPlayback()
        {
        }
        #endregion

        #region IDeviceUI Members

        /// <summary>
        /// The connectivity icon and tooltip are read for the device id in the event, not for this
        /// view's id.
        /// </summary>
        public void ConnectivityChanged(ConnectivityStatusChangedEventArgs e)
        {
            ConnectStatus.Background = CoreWindow.Actual.GetConnectivityIconBrush(e.DeviceId);
            ConnectStatusTooltip.Content = CoreWindow.Actual.GetConnectivityIconTooltip(e.DeviceId);
        }

        public void BatteryChanged(BatteryStatusChangedEventArgs e)
        {
            BatteryStatus.Visibility = CoreWindow.Actual.GetBatteryIconVisibility(e.DeviceId);
            BatteryStatus.Background = CoreWindow.Actual.GetBatteryIconBrush(e.DeviceId);
            BatteryStatusTooltip.Content = CoreWindow.Actual.GetBatteryIconTooltip(e.DeviceId);
        }

        public void FirmwareChanged(FirmwareVersionChangedEventArgs e)
        {
            // The version is appended after the localized label and a space.
            MoreSettingsCtl.FirmwareVersion = TryFindResource("More:FirmwareVersion") + " " + e.Version;
        }

        #endregion

        #region IMouseUI Members
        // Used for checking the more settings control when a device whose firmware has been updated arrives.
        public void DeviceArrived(DeviceArrivedEventArgs e)
        {
            //Refresh FW version display if more settings controls is open
            if (MoreSettingsCtl.IsMoreSettingsOpen)
            {
                // Re-queries the firmware version only while the more-settings panel is open to
                // show it.
                PostToMgr.SendDeviceFirmwareVersionQuery(DeviceId);
            }
            AddDevButton.CheckDeviceButtonState();
            // The add-device button is refreshed for any device, but the connectivity icon only
            // for this one.
            if (e.DeviceId == DeviceId)
            {
                ConnectStatus.Background = CoreWindow.Actual.GetConnectivityIconBrush(DeviceId);
                ConnectStatusTooltip.Content = CoreWindow.Actual.GetConnectivityIconTooltip(DeviceId);
            }
        }

        public void DeviceDeparted(DeviceDepartedEventArgs e)
        {
            AddDevButton.CheckDeviceButtonState();
        }

        public void EnumerateDeviceBegin(EnumerateDeviceBeginEventArgs e)
        {
            AddDevButton.CheckDeviceButtonState();
        }
        public void EnumerateDeviceEnd(EnumerateDeviceEndEventArgs e)
        {
            AddDevButton.CheckDeviceButtonState();
        }

        /// <summary>
        /// A Download result for this device only ends a pending video download. Every other result
        /// is processed only during a manual update.
        /// </summary>
        public void SoftwareUpdates(SoftwareUpdateResultsEventArgs e)
        {
            if (IPC.Message.SoftwareUpdateId.Download == e.SwId &&
                DeviceId == e.SwIdParameter)
            {
                if (UpdateTypes.VideoDownload == _curUpdateType)
                {
                    _curUpdateType = UpdateTypes.None;
                }
            }
            else if (UpdateTypes.ManualUpdateVideo == _curUpdateType)
            {
                // When updates exist, the update-complete modal is shown, except for install and
                // install-pending results. ReturnFromModal handles its buttons.
                if (IPC.Message.SoftwareUpdateId.Install != e.SwId && IPC.Message.SoftwareUpdateId.InstallPending != e.SwId &&
                   IPC.Message.SoftwareUpdateResult.Updates_Exist == e.Result)
                {
                    ShowModal(ModalTypes.SoftwareUpdateComplete, TryFindResource("Modal:InteractiveUpdates") as string);
                }
                // A completed rescan with parameter 0 prompts a restart of the UI.
                if (IPC.Message.SoftwareUpdateId.Install != e.SwId &&
                    IPC.Message.SoftwareUpdateId.Rescan == e.SwId &&
                    0 == e.SwIdParameter &&
                    IPC.Message.SoftwareUpdateResult.Complete == e.Result)
                {//If Rescan complete, prompt to relaunch
                    ShowModal(ModalTypes.PromptRestartUI, TryFindResource("Modal:RelaunchUI") as string);
                }
                // Canceled and Pending results use the medium font brush; every other result uses
                // the teal highlight.
                SolidColorBrush resBrush = (IPC.Message.SoftwareUpdateResult.Canceled == e.Result ||
                                            IPC.Message.SoftwareUpdateResult.Pending == e.Result) ?
                        TryFindResource("TaihoMediumFontBrush") as SolidColorBrush :
                        TryFindResource("TealHighlightBrush") as SolidColorBrush;
                MoreSettingsCtl.SetSoftwareUpdateBrush(resBrush);
                //Avoid overwrite of download progress window
                if (ModalTypes.SoftwareUpdateComplete != CoreWindow.Actual.CurrentModalType)
                {
                    // The status text comes from a resource keyed by the result name, for example
                    // UpdateStatus:Complete.
                    MoreSettingsCtl.SetSoftwareUpdateText(TryFindResource("UpdateStatus:" + e.Result) as string);
                }
                // InstallSuccess and Updates_Exist overwrite the text set above: a fixed success
                // message and an empty string.
                if (IPC.Message.SoftwareUpdateResult.InstallSuccess == e.Result)
                {
                    MoreSettingsCtl.SetSoftwareUpdateBrush(TryFindResource("TealHighlightBrush") as SolidColorBrush);
                    MoreSettingsCtl.SetSoftwareUpdateText(TryFindResource("UpdateStatus:InstallSuccess") as string);
                }
                else if (IPC.Message.SoftwareUpdateResult.Updates_Exist == e.Result)
                {
                    MoreSettingsCtl.SetSoftwareUpdateText(string.Empty);
                }
            }
        }

        /// <summary>
        /// Raises the skip flag only when the checkbox will really change, in the same way as in
        /// AddedToView.
        /// </summary>
        public void ButtonSwapState(ButtonSwapStateEventArgs e)
        {
            _isGlobalSwapUpdating = GlobalButtonSwapCheckbox.IsChecked != e.State.Equals(IPC.Message.GlobalButtonSwapState.SwapState) || GlobalButtonSwapCheckbox.IsChecked == null;
            GlobalButtonSwapCheckbox.IsChecked = e.State.Equals(IPC.Message.GlobalButtonSwapState.SwapState);
        }

        /// <summary>
        /// Refreshes the DPI channel shown in any open handler, then moves the pointer-speed
        /// slider.
        /// </summary>
        public void DpiShiftUpdated(DpiShiftUpdatedEventArgs e)
        {
            if (null != _keyOpts)
            {
                _keyOpts.UpdateSelectedDpiChannel();
            }
            if (null != _gestureControl)
            {
                _gestureControl.UpdateSelectedDpiChannel();
            }
            UpdatePointerSpeed( e.DeviceId );
            
        }
        /// <summary>
        /// Only the first slider for feature 0x2201 is considered. It takes the tracked value only
        /// when the core window has an entry for this device for that same feature; otherwise
        /// nothing changes.
        /// </summary>
        public void UpdatePointerSpeed( uint devId )
        {
            foreach( IGestureOption opt in PointClickOptions )
            {
                ParamOptionSlider pslider = opt as ParamOptionSlider;
                if( null != pslider && 0x2201 == pslider.FeatureId )
                {
                    if( !CoreWindow.Actual.DpiShiftDict.ContainsKey( devId ) )
                    {
                        break;
                    }
                    FenleRix.Models.DpiShiftTracking trk = CoreWindow.Actual.DpiShiftDict[devId];
                    if( 0x2201 != trk.FeatureId )
                    {
                        break;
                    }
                    //Set as parsed, not UI'ed
                    pslider.UpdateValue( trk.Value, false );
                    break;
                }
            }
        }
        #endregion

        #region Utility Members
        private PropertyChangedEventHandler _propertyChanged;
        /// <summary>
        /// Add and remove replace the delegate without locking. If another thread changes the field
        /// between the read and CompareExchange, the loop reads again and retries.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged
        {
            add
            {
                PropertyChangedEventHandler oldHandler, newHandler;
                do
                {
                    oldHandler = _propertyChanged;
                    newHandler = (PropertyChangedEventHandler)System.Delegate.Combine(oldHandler, value);
                } while (System.Threading.Interlocked.CompareExchange<PropertyChangedEventHandler>(
                    ref _propertyChanged, newHandler, oldHandler) != oldHandler);
            }
            remove
            {
                PropertyChangedEventHandler oldHandler, newHandler;
                do
                {
                    oldHandler = _propertyChanged;
                    newHandler = (PropertyChangedEventHandler)System.Delegate.Remove(oldHandler, value);
                } while (System.Threading.Interlocked.CompareExchange<PropertyChangedEventHandler>(
                    ref _propertyChanged, newHandler, oldHandler) != oldHandler);
            }
        }
        /// <summary>
        /// The handler is copied to a local first, so a remove on another thread cannot null it
        /// between the check and the call.
        /// </summary>
        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChangedEventHandler handler = _propertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        public CustomPopupPlacement[] PopupPlacement_RightEdgeAlignTop(Size popupSize, Size targetSize, Point offset)
        {
            // Aligns the right edges and places the popup 6 units above the target. For a target
            // 200 wide and a popup 150 by 40, the offset is (50, -46).
            CustomPopupPlacement placement = new CustomPopupPlacement(new Point(targetSize.Width - popupSize.Width, -6 - popupSize.Height), PopupPrimaryAxis.Vertical);
            return new CustomPopupPlacement[] { placement };
        }

        public CustomPopupPlacement[] PopupPlacement_RightEdgeAlignBottom(Size popupSize, Size targetSize, Point offset)
        {
            // Aligns the right edges and places the popup 6 units below the target's bottom edge.
            CustomPopupPlacement placement = new CustomPopupPlacement(new Point(targetSize.Width - popupSize.Width, targetSize.Height + 6), PopupPrimaryAxis.Vertical);
            return new CustomPopupPlacement[] { placement };
        }

        public CustomPopupPlacement[] PopupPlacement_LeftEdgeAlignBottom(Size popupSize, Size targetSize, Point offset)
        {
            // Shifts the popup 2 units left of the target and 2 units below its bottom edge,
            // whatever the popup size.
            CustomPopupPlacement placement = new CustomPopupPlacement(new Point(-2, targetSize.Height + 2), PopupPrimaryAxis.Vertical);
            return new CustomPopupPlacement[] { placement };
        }

        #endregion
    }
}
