using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using FenleRix.Views;

namespace FenleRix.Controls
{
    /// <summary>
    /// A row of the Point &amp; Scroll tab: its label over a slider or a choice. A change is written to the
    /// device model, saved, sent to the manager, and the page hears of it through OptionChanged.
    /// </summary>
    public abstract class OptionRow : UserControl, IGestureOption
    {
        protected readonly IDeviceUI _ui;
        protected readonly StackPanel _panel = new StackPanel();
        Slider _slider;
        ComboBox _select;
        TextBlock _valueText;
        DockPanel _hints;
        bool _isMovingOnly;
        bool _isDragging;

        protected OptionRow(IDeviceUI ui, ushort featureId, string label)
        {
            _ui = ui;
            FeatureId = featureId;
            IsHilightable = true;
            _panel.Margin = new Thickness(6, 4, 6, 8);
            _panel.Children.Add(new TextBlock { Text = label, FontWeight = FontWeights.SemiBold });
            Content = _panel;
        }

        public ushort FeatureId { get; }

        public bool IsHilightable { get; set; }

        /// <summary>
        /// The min and max labels under a slider.
        /// </summary>
        public bool IsShowingHints
        {
            get { return Visibility.Visible == _hints.Visibility; }
            set { _hints.Visibility = value ? Visibility.Visible : Visibility.Collapsed; }
        }

        /// <summary>
        /// Writes the slider's value, or the index of the choice, into the device model and gives the
        /// value sent to the manager.
        /// </summary>
        protected abstract ushort Write(int value);

        protected void AddSlider(int min, int max, int step, int value, bool isShowingHints)
        {
            _valueText = new TextBlock { Text = value.ToString() };
            _slider = new Slider { Minimum = min, Maximum = max, TickFrequency = step, IsSnapToTickEnabled = true, Value = value };
            _slider.ValueChanged += Slider_ValueChanged;
            // A drag is saved once, when it ends, so the pipe is not flooded while sliding.
            _slider.AddHandler(Thumb.DragStartedEvent, new DragStartedEventHandler(Slider_DragStarted), true);
            _slider.AddHandler(Thumb.DragCompletedEvent, new DragCompletedEventHandler(Slider_DragCompleted), true);
            _hints = new DockPanel();
            TextBlock maxText = new TextBlock { Text = max.ToString() };
            DockPanel.SetDock(maxText, Dock.Right);
            _hints.Children.Add(maxText);
            _hints.Children.Add(new TextBlock { Text = min.ToString() });
            _panel.Children.Add(_valueText);
            _panel.Children.Add(_slider);
            _panel.Children.Add(_hints);
            IsShowingHints = isShowingHints;
        }

        /// <summary>
        /// Moves the slider; only a move that is saved reaches the device model and the manager.
        /// </summary>
        protected void MoveSlider(int value, bool save)
        {
            _isMovingOnly = !save;
            _slider.Value = value;
            _isMovingOnly = false;
        }

        protected void AddSelect(List<string> labels, int selected)
        {
            _select = new ComboBox { ItemsSource = labels, SelectedIndex = selected, HorizontalAlignment = HorizontalAlignment.Left, MinWidth = 160 };
            _select.SelectionChanged += Select_SelectionChanged;
            _panel.Children.Add(_select);
        }

        public void CleanUp()
        {
            if (null != _slider)
            {
                _slider.ValueChanged -= Slider_ValueChanged;
                _slider.RemoveHandler(Thumb.DragStartedEvent, new DragStartedEventHandler(Slider_DragStarted));
                _slider.RemoveHandler(Thumb.DragCompletedEvent, new DragCompletedEventHandler(Slider_DragCompleted));
            }
            if (null != _select)
            {
                _select.SelectionChanged -= Select_SelectionChanged;
            }
        }

        protected override void OnMouseEnter(MouseEventArgs e)
        {
            base.OnMouseEnter(e);
            if (IsHilightable)
            {
                Background = TryFindResource("TealHighlightBrush") as Brush;
            }
        }

        protected override void OnMouseLeave(MouseEventArgs e)
        {
            base.OnMouseLeave(e);
            ClearValue(BackgroundProperty);
        }

        private void Slider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            _valueText.Text = ((int)_slider.Value).ToString();
            if (!_isMovingOnly && !_isDragging)
            {
                Commit((int)_slider.Value);
            }
        }

        private void Slider_DragStarted(object sender, DragStartedEventArgs e)
        {
            _isDragging = true;
        }

        private void Slider_DragCompleted(object sender, DragCompletedEventArgs e)
        {
            _isDragging = false;
            Commit((int)_slider.Value);
        }

        private void Select_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            Commit(_select.SelectedIndex);
        }

        void Commit(int value)
        {
            HandlerHelper.Save(_ui, FeatureId, Write(value));
            _ui.OptionChanged();
        }
    }
}
