/*
 * Builds eight identical register-polling panels at run time and passes user edits in them to
 * _regPollVM. Each panel holds MMD and register address boxes, a bit-range filter, a chart, a
 * scrolling value text, and an origin slider with its own text box. Per-row controls are kept in
 * parallel arrays indexed by measurement number, and the handlers recover that number from control
 * names of the form "kind_index". The filter array is shared with _regPollVM, which pushes slider
 * changes back through its UpdateSlider event, while slider moves call UpdateDisplayValues.
 * Buttons start, stop and save a measurement and load or unload a script.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Shapes;
using System.Windows.Media;
using System.Windows.Threading;
using System.Windows.Controls.DataVisualization;
using System.Windows.Controls.DataVisualization.Charting;
using CoreLibrary;
using System.Windows.Media.Animation;
using InterfaceToMSP430Library;

namespace DIEP_GUI.RegisterPolling
{
    /// <summary>
    /// Interaction logic for RegisterPollingView.xaml
    /// </summary>
    public partial class RegisterPollingView : UserControl
    {
        /// <summary>
        /// Number of polling rows; it sizes every per-row array and bounds the constructor loop and
        /// the step-width loop.
        /// </summary>
        private const int _amountOfMeasurements = 8;
        /// <summary>
        /// Passed to _regPollVM.SetInitialValues together with the row count.
        /// </summary>
        private const int _amountOfDisplayedValues = 40;
        private const int _maxDisplayedValues = 40;
        /// <summary>
        /// Upper bound accepted by Tb_PollFreqTextChanged; values from 1 to 100 are taken, anything
        /// else is rejected.
        /// </summary>
        private const int _maxPollFrequency = 100;
        private const string _xAxisTitle = "Time";
        private const string _yAxisTitle = "Values";
        /// <summary>
        /// Also the starting text of each row's filter error label, which matches the default
        /// filter of bits 15 to 0: that range is 16 bits wide and so over the limit of 4.
        /// </summary>
        private const string _tooLargeBitfieldfilterMessage = "The maximum of bits that can be displayed is 4.";

        private string[] _measurementNames = new string[_amountOfMeasurements];
        
        /// <summary>
        /// These arrays run in parallel and are indexed by row number. Handlers find the entry
        /// through the number at the end of the sender's name.
        /// </summary>
        private Label[] _registerErrorLabels = new Label[_amountOfMeasurements];
        private Ellipse[] _existLEDs = new Ellipse[_amountOfMeasurements];
        /// <summary>
        /// This same array instance is handed to SetInitialValues, so _regPollVM sees the MSB and
        /// LSB values that FiltervalChanged writes into it.
        /// </summary>
        private Filterpair[] _bitfieldFilter = new Filterpair[_amountOfMeasurements];
        private Slider[] _originSlider = new Slider[_amountOfMeasurements];
        private Label[] _bitfieldErrorLabels = new Label[_amountOfMeasurements];
        /// <summary>
        /// One Binding object is applied to every slider and to its text box. The path EnableSlider
        /// is resolved against each control's DataContext.
        /// </summary>
        private Binding _sliderEnabledBinding = new Binding("EnableSlider");
        private Chart[] _charts = new Chart[_amountOfMeasurements];
        private TextBlock[] _valueDisplay = new TextBlock[_amountOfMeasurements];
        private LinearAxis[] _yAxis = new LinearAxis[_amountOfMeasurements];
        private LinearAxis[] _xAxis = new LinearAxis[_amountOfMeasurements];

        public RegisterPollingView()
        {
            InitializeComponent();
            Logger.SetLogManager("RegisterPollingView");
            

            // The filter array is passed before its elements are created in the loop below.
            // Because the reference is shared, the entries filled in afterwards are still visible
            // to _regPollVM.
            _regPollVM.SetInitialValues(_amountOfMeasurements, _amountOfDisplayedValues, _bitfieldFilter);

            for (int i = 0; i < _amountOfMeasurements; i++)
            {
                _regPollVM.InitiateMeasurement(i);
                // The default range 15..0 spans 16 bits, which FiltervalChanged would reject. It
                // is only checked once the user edits a filter box.
                _bitfieldFilter[i] = new Filterpair(15, 0);
                // The slider starts with range 0..0, so it stays at 0 until UpdateSlider widens
                // it. The name "Slider_i" lets _Scrollbar_ValueChanged recover the row.
                Slider originSlider = new Slider()
                {
                    Orientation = Orientation.Horizontal,
                    IsSnapToTickEnabled = true,
                    TickFrequency = 1,
                    IsEnabled = false,
                    Minimum = 0,
                    Maximum =0,
                    Style = (Style)Resources["BrightYellowSlider"],
                    Name = String.Format("Slider_{0}",i),
                };
                // The binding replaces the local IsEnabled = false from the initializer.
                // UpdateSlider later uses SetCurrentValue so that this binding is not removed.
                originSlider.SetBinding(Slider.IsEnabledProperty, _sliderEnabledBinding);
                _originSlider[i] = originSlider;

                
                _regPollVM.UpdateSlider +=UpdateSlider;

                // This must run before GenerateOnePollingView, which places _charts[i] into the
                // panel's grid.
                CreateOneChart(i);

                Grid_Charts.Children.Add(GenerateOnePollingView(i));
            }
        }

        /// <summary>
        /// Builds one line chart for a row and stores the chart and both axes in the row arrays.
        /// FiltervalChanged and Tb_PollFreqTextChanged later resize and rescale them through those
        /// arrays.
        /// </summary>
        private void CreateOneChart(int row)
        {
            Chart newChart = new Chart();
            {
                newChart.MinHeight = 200;
                newChart.MaxHeight = 500;
                newChart.IsEnabled = true;
                newChart.Margin = new Thickness(0, 5, 0, 5);
                newChart.LegendStyle = (Style)Resources["NoLegendStyle"];
                newChart.BorderThickness = new Thickness(0);
            }

            LineSeries registerOneChart = new LineSeries();
            {
                // Points come from DisplayedMeasurements[row]. Each item's Key gives the x
                // position and its Value gives the y position.
                registerOneChart.ItemsSource = _regPollVM.DisplayedMeasurements[row];
                registerOneChart.DependentValuePath = "Value";
                registerOneChart.IndependentValuePath = "Key";
                registerOneChart.IsEnabled = true;
                registerOneChart.IsSelectionEnabled = true;
            }

            // The x tick interval starts at 1 and is replaced by the step width once a valid poll
            // step is entered.
            LinearAxis horizontalAxis = new LinearAxis() { Orientation = AxisOrientation.X, Title = _xAxisTitle, Interval = 1 };
            registerOneChart.IndependentAxis = horizontalAxis;
            _xAxis[row] = horizontalAxis;

            // The y range is 0..0 until a valid filter makes FiltervalChanged set Maximum to
            // 2^bits - 1.
            _yAxis[row] = new LinearAxis()
            {
                Orientation = AxisOrientation.Y,
                Title = _yAxisTitle,
                Interval = 1,
                ShowGridLines = true,
                Minimum = 0,
                Maximum = 0
            };
            registerOneChart.DependentRangeAxis = _yAxis[row];
            newChart.Series.Add(registerOneChart);

            _charts[row] = newChart;
        }

        /// <summary>
        /// Lays out a row inside an Expander. Grid row 0 holds the address inputs and row 1 the bit
        /// filter. Row 2 holds the chart in column 0 and the value text in column 1. Row 3 holds
        /// the Origin label and row 4 the slider with its text box.
        /// </summary>
        private Expander GenerateOnePollingView(int row)
        {
            Binding enableBinding = new Binding("EnableAllUIElements");
            Expander registerView = new Expander();

           
            //Create a border, used to have a rectangle around the content OnePollingView
            Border onePollingViewBorder = new Border()
            {
                BorderBrush = new SolidColorBrush(Colors.Black),
                BorderThickness = new Thickness(2),
                Margin = new Thickness(4)
            };
            //Create a parrent Grid, inside the border which holds all elements from this OnePollingView
            Grid onePollingViewGrid = new Grid()
            {
                Margin = new Thickness(4)
            };
            // Column 0 takes the remaining width for the chart and slider, and column 1 sizes to
            // its content, such as the value display and the origin text box.
            onePollingViewGrid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });
            onePollingViewGrid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(0, GridUnitType.Auto) });
            onePollingViewGrid.RowDefinitions.Add(new RowDefinition() { Height = GridLength.Auto });
            onePollingViewGrid.RowDefinitions.Add(new RowDefinition() { Height = GridLength.Auto });
            onePollingViewGrid.RowDefinitions.Add(new RowDefinition() { Height = GridLength.Auto });
            onePollingViewGrid.RowDefinitions.Add(new RowDefinition() { Height = GridLength.Auto });
            onePollingViewGrid.RowDefinitions.Add(new RowDefinition() { Height = GridLength.Auto });

            onePollingViewBorder.Child = onePollingViewGrid;
            registerView.Content = onePollingViewBorder;

            //Create Stackpanel for MMD and register address input and fill it with the Label and Textboxes
            StackPanel newAddressPanel = new StackPanel() { Orientation = Orientation.Horizontal };
            // The address panel spans both columns, so its long hint label is not squeezed into
            // column 0.
            Grid.SetColumnSpan(newAddressPanel, 2);
            onePollingViewGrid.Children.Add(newAddressPanel);

            Label mmdLabel = new Label() { Content = "MMD:" };
            newAddressPanel.Children.Add(mmdLabel);

            // The name "mmd_row" is split on '_' by AddressChanged to get both the field kind and
            // the row. MaxLength 2 limits the MMD to two characters.
            TextBox mmdTextBox = new TextBox()
            {
                MinWidth = 40,
                MaxLength = 2,
                Name = String.Format("mmd_{0}", row),
                VerticalContentAlignment = VerticalAlignment.Center,
            };
            mmdTextBox.SetBinding(TextBox.IsEnabledProperty, enableBinding);
            mmdTextBox.TextChanged += AddressChanged;
            newAddressPanel.Children.Add(mmdTextBox);

            Label registerLable = new Label() { Content = "Register:", Margin = new Thickness(5, 0, 0, 0) };
            newAddressPanel.Children.Add(registerLable);

            // Allows four characters for the register address; the name "register_row" tells
            // AddressChanged which field changed.
            TextBox registerTextBox = new TextBox()
            {
                MinWidth = 80,
                MaxLength = 4,
                Name = String.Format("register_{0}", row),
                VerticalContentAlignment = VerticalAlignment.Center
            };
            registerTextBox.SetBinding(TextBox.IsEnabledProperty, enableBinding);
            registerTextBox.TextChanged += AddressChanged;
            newAddressPanel.Children.Add(registerTextBox);

            // The LED stays red until NewAddressEntry accepts the address pair.
            Ellipse Exist_LED = new Ellipse() { Name = "Exist_LED", Width = 10, Height = 10, Fill = new SolidColorBrush(Colors.Red), Stroke = new SolidColorBrush(Colors.Black), Margin = new Thickness(10, 0, 10, 0) };
            _existLEDs[row] = Exist_LED;
            newAddressPanel.Children.Add(Exist_LED);

            Label Lb_Exist = new Label() { Content = "Enter a complete MMD (1Byte) and complete register address (2Byte)", Width = Double.NaN };
            _registerErrorLabels[row] = Lb_Exist;
            newAddressPanel.Children.Add(Lb_Exist);

            StackPanel bitfieldPanel = new StackPanel() { Orientation = Orientation.Horizontal, Margin = new Thickness(0, 5, 0, 0) };
            bitfieldPanel.Children.Add(new Label() { Content = "Bitfield filter:         " });

            Label MsbLabel = new Label() { Content = "From bit" };
            bitfieldPanel.Children.Add(MsbLabel);

            // Text is set before TextChanged is attached, so the default 15 does not run
            // FiltervalChanged during construction.
            TextBox msbTb = new TextBox()
            {
                Name = String.Format("msb_{0}", row),
                Text = "15",
                MinWidth = 30,
                VerticalContentAlignment = VerticalAlignment.Center,
                MaxLength = 2
            };
            msbTb.TextChanged += FiltervalChanged;
            bitfieldPanel.Children.Add(msbTb);

            Label toLabel = new Label() { Content = "To" };
            bitfieldPanel.Children.Add(toLabel);

            TextBox lsbTb = new TextBox()
            {
                Name = String.Format("lsb_{0}", row),
                Text = "0",
                MinWidth = 30,
                VerticalContentAlignment = VerticalAlignment.Center,
                MaxLength = 2
            };
            lsbTb.TextChanged += FiltervalChanged;
            bitfieldPanel.Children.Add(lsbTb);

            Label Lb_FilterError = new Label() { Content = _tooLargeBitfieldfilterMessage };
            bitfieldPanel.Children.Add(Lb_FilterError);
            _bitfieldErrorLabels[row] = Lb_FilterError;

            Grid.SetRow(bitfieldPanel, 1);

            onePollingViewGrid.Children.Add(bitfieldPanel);

            Grid.SetRow(_charts[row], 2);
            onePollingViewGrid.Children.Add(_charts[row]);

            //Bind a display for the measured Value
            Binding valueBinding = new Binding(String.Format("DisplayPureValue[{0}]", row));

            ScrollViewer valueScroller = new ScrollViewer();
            // The fixed height of 300 keeps long value text inside the ScrollViewer instead of
            // growing the row.
            Border Display_Border = new Border()
            {
                BorderBrush = new SolidColorBrush(Colors.DarkGray),
                BorderThickness = new Thickness(2),
                Margin = new Thickness(2),
                Height = 300,
                VerticalAlignment = VerticalAlignment.Center,
            };
            Display_Border.Child = valueScroller;
            TextBlock valueDisplayGrid = new TextBlock() { MinWidth = 120 };
            valueDisplayGrid.SetBinding(TextBlock.TextProperty, valueBinding);
            _valueDisplay[row] = valueDisplayGrid;
            Grid valueParentPanel = new Grid();
            valueParentPanel.Children.Add(valueDisplayGrid);
            valueScroller.Content = valueParentPanel;
            Grid.SetColumn(Display_Border, 1);
            Grid.SetRow(Display_Border, 2);
            onePollingViewGrid.Children.Add(Display_Border);

            Slider polledValueSlider = _originSlider[row];            
            // Any change to Value, whether from dragging, the text box or UpdateSlider, reaches
            // the view model through this handler.
            polledValueSlider.ValueChanged += _Scrollbar_ValueChanged;

            Label originLabel = new Label()
            {
                Content = "Origin",
                VerticalAlignment = VerticalAlignment.Bottom,
                DataContext = polledValueSlider.Value
            };

            // TextBox.Text binds two-way by default and updates on lost focus. A typed number
            // therefore moves the slider, and the slider coerces it into its Minimum..Maximum
            // range.
            Binding maxValueBinding = new Binding("Value");
            maxValueBinding.Source = polledValueSlider;
            TextBox maxValueTextbox = new TextBox() { MinWidth = 40};
                maxValueTextbox.SetBinding(TextBox.TextProperty, maxValueBinding);
                maxValueTextbox.SetBinding(TextBox.IsEnabledProperty, _sliderEnabledBinding);
                
                Grid.SetColumn(originLabel, 1);
                Grid.SetColumn(maxValueTextbox, 1);
                Grid.SetRow(polledValueSlider, 4);
                Grid.SetRow(originLabel, 3);
                Grid.SetRow(maxValueTextbox, 4);
                onePollingViewGrid.Children.Add(polledValueSlider);
                onePollingViewGrid.Children.Add(originLabel);
                onePollingViewGrid.Children.Add(maxValueTextbox);


            // Places the expander in the row of Grid_Charts that matches its measurement index.
            Grid.SetRow(registerView, row);
            return registerView;
        }

        private void AddressChanged(Object sender, TextChangedEventArgs e)
        {
            try
            {
                TextBox changedTextBox = (TextBox)sender;
                // For example, "register_3" gives the kind "register" and row 3. The kind tells
                // NewAddressEntry which part of the address changed.
                string textboxName = changedTextBox.Name.Split('_')[0];
                int polltargetNumber = Int32.Parse(changedTextBox.Name.Split('_')[1]);

                string newValue = changedTextBox.Text;

                string newLabelContent;
                // The label text comes back through the out parameter in both cases. The boolean
                // result only picks the LED colour.
                if (_regPollVM.NewAddressEntry(polltargetNumber, textboxName, newValue, out newLabelContent))
                {
                    _existLEDs[polltargetNumber].Fill = new SolidColorBrush(Colors.Green);
                }
                else
                {
                    _existLEDs[polltargetNumber].Fill = new SolidColorBrush(Colors.Red);
                }
                _registerErrorLabels[polltargetNumber].Content = newLabelContent;
            }
            catch (Exception ex)
            {
                Logger.LogMessage(logLevel.Error, "In the change of an address value in Register polling caused the following exception: " + ex.Message);
            }
        }

        private void FiltervalChanged(Object sender, TextChangedEventArgs e)
        {
            try
            {
                TextBox tb = (TextBox)sender;
                string name = tb.Name;
                int filterValue;
                bool isInt = true;
                // Empty text counts as a valid 0, so clearing a box while retyping does not show
                // the "not an integer" error.
                if (tb.Text == "")
                {
                    filterValue = 0;
                }
                else
                {
                    isInt = Int32.TryParse(tb.Text, out filterValue);

                    if (!isInt)
                    {
                        filterValue = 0;
                    }
                }

                string filterIdent = name.Split('_')[0];
                int i = Int32.Parse(name.Split('_')[1]);

                if (filterIdent == "msb")
                {
                    // The new bound is stored before it is validated, so an invalid pair also
                    // stays in the shared array. Only the UpdateDisplayingFilter call is skipped
                    // for it.
                    _bitfieldFilter[i].MSB = filterValue;
                }
                else
                {
                    _bitfieldFilter[i].LSB = filterValue;
                }


                //Calculate new Bitsize
                int bitSize = _bitfieldFilter[i].MSB - _bitfieldFilter[i].LSB + 1;
                int maxVal;

                // Errors are checked in order: non-integer text first, then a reversed or empty
                // range, then a range wider than 4 bits. Every error case zeroes the y maximum and
                // the size.
                if (bitSize <= 0 || bitSize > 4 || !isInt)
                {
                    if(!isInt)
                    {
                        _bitfieldErrorLabels[i].Content = "Entered sign is not an integer";
                    }
                    else if(bitSize <=0)
                    {
                        _bitfieldErrorLabels[i].Content = "The bitfield needs to start with the MSB and ends with the LSB";
                    }
                    else
                    {
                        _bitfieldErrorLabels[i].Content = _tooLargeBitfieldfilterMessage;
                    }
                    maxVal = 0;
                    bitSize = 0;
                }
                else
                {
                    // For a 4-bit field, 2^4 - 1 = 15 becomes the y-axis maximum; a 1-bit field
                    // gives 1.
                    maxVal = (int)Math.Pow(2, bitSize) - 1;
                    _regPollVM.UpdateDisplayingFilter(i);
                    _bitfieldErrorLabels[i].Content = "";
                }
                _yAxis[i].Maximum = maxVal;

                // The chart is allotted 100 per bit, but MinHeight 200 and MaxHeight 500 clamp it.
                // Sizes 0, 1 and 2 therefore all render at 200, and 4 bits render at 400.
                _charts[i].Height = 100 * bitSize;
            }
            catch (Exception ex)
            {
                Logger.LogMessage(logLevel.Error, "Adjusting the filtered value caused the exception: " + ex.Message);
            }
        }

        /// <summary>
        /// Handles _regPollVM's UpdateSlider event for one row. A change to Value raises
        /// ValueChanged, which sends the new origin back through UpdateDisplayValues.
        /// </summary>
        private void UpdateSlider(int index, bool enable, int maxValue)
        {
            // Value is set before Maximum. While Maximum is still the old bound, a larger value is
            // clamped and the slider ends below maxValue; setting Maximum first would let Value
            // reach it.
            // Set as current value, so the binding to EnableSlider stays in place.
            _originSlider[index].SetCurrentValue(Slider.IsEnabledProperty, enable);
            _originSlider[index].Value = maxValue;
            _originSlider[index].Maximum = maxValue;
        }

        private void _Scrollbar_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            Slider changedSlider = (Slider)sender;
            // Recovers the row from the name given in the constructor, for example "Slider_5"
            // gives 5.
            int index = Int32.Parse(changedSlider.Name.Split('_')[1]);
            // The cast truncates any fraction, so a value of 2.7 typed into the bound text box is
            // sent as 2.
            _regPollVM.UpdateDisplayValues(index, (int)changedSlider.Value);
        }

        private void Tb_PollFreqTextChanged(object sender, TextChangedEventArgs e)
        {
            int stepWidth;

            // Only whole numbers from 1 up to 100 are taken as the step width; anything else sets
            // TimeStepwidth to 0 and shows an error.
            if (int.TryParse(((TextBox)sender).Text, out stepWidth))
            {
                if (stepWidth > 0 && stepWidth <= _maxPollFrequency)
                {
                    _regPollVM.TimeStepwidth = stepWidth;
                    Lb_ErrorPollFreq.Content = "";
                    
                    //adjust the update frequency of all charts
                    for (int i = 0; i < _amountOfMeasurements; i++)
                    {
                        // Each chart's x tick spacing follows the step width. For example,
                        // entering 25 sets Interval to 25 on all eight x axes; invalid entries
                        // leave the axes as they were.
                        _xAxis[i].Interval = stepWidth;
                    }
                }
                else
                {
                    _regPollVM.TimeStepwidth = 0;
                    Lb_ErrorPollFreq.Content = "Value out of range";
                }
            }
            else
            {
                _regPollVM.TimeStepwidth = 0;
                Lb_ErrorPollFreq.Content = "Invalid entry";
            }
        }

        private void Btn_Stop_Click(object sender, RoutedEventArgs e)
        {
            _regPollVM.StopMeasurement();
        }

        private void Btn_Start_Click(object sender, RoutedEventArgs e)
        {
            bool possibleToStart = true;
            // The prompt only appears when _regPollVM reports unsaved data. Answering No starts
            // without saving.
            if (_regPollVM.UnsavedChanges)
            {
                if (MessageBox.Show("The last measurements are not saved yet and will be lost when a new is started. Do you want to save the measurement?", "Unsafed changes in current recipe", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                {
                    // SaveMeasurement returns false when the dialog is dismissed, and this blocks
                    // the start.
                    possibleToStart = SaveMeasurement();
                }
                else
                {
                    possibleToStart = true;
                }
            }
            // Starts only when there was nothing to save, the user declined to save, or the save
            // dialog was confirmed.
            if (possibleToStart)
            {
                _regPollVM.StartMeasurement();
            }
        }

        /// <summary>
        /// Set once by the type initializer, so it holds the dispatcher of the thread that first
        /// uses this class. It is shared by all instances.
        /// </summary>
        public static Dispatcher dispatcher = Dispatcher.CurrentDispatcher;

        private void Btn_SaveToFile_Click(object sender, RoutedEventArgs e)
        {
            SaveMeasurement();
        }

        /// <summary>
        /// Returns true only after a file name was chosen and SaveMeasurements was called with it.
        /// A cancelled dialog returns false and nothing is written.
        /// </summary>
        private bool SaveMeasurement()
        {
            Microsoft.Win32.SaveFileDialog saveFileDialog = new Microsoft.Win32.SaveFileDialog();
            saveFileDialog.Filter = "Text files (*.txt)|*.txt";
            // ShowDialog returns a nullable bool, so the check compares against true rather than
            // testing truthiness.
            bool? result = saveFileDialog.ShowDialog();
            if (result == true)
            {
                _regPollVM.SaveMeasurements(saveFileDialog.FileName);
                return true;
            }
            return false;
        }

        private void Btn_LoadScript_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Failures while loading are logged with their message and otherwise ignored, so
                // the view stays usable.
                _regPollVM.LoadScript();
            }
            catch (Exception ex)
            {
                Logger.LogMessage(logLevel.Error, "Loading a script caused the exception: " + ex.Message);
            }
        }

        private void Btn_UnloadScript_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                _regPollVM.UnloadScript();
            }
            catch (Exception)
            {
            }
        }
    }
}
