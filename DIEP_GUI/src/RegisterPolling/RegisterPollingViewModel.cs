using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using CoreLibrary;
using CoreLibrary.NumberFormats;
using DIEP_GUI.ApplicationMenu;
using InterfaceToMSP430Library;
using PHYRegisterImageLibrary;
using SerializableMSPCommandoLibrary;

namespace DIEP_GUI.RegisterPolling
{
    /// <summary>
    /// Polls up to a fixed number of registers (rows) through the communication server, keeps
    /// every polled value per row and prepares the part of them the view displays: from the row's
    /// origin on, cut to the row's bitfield filter.
    /// </summary>
    public class RegisterPollingViewModel : INotifyPropertyChanged
    {
        private const string incompleteAddress = "Enter a complete MMD (1Byte) and complete register address (2Byte)";
        private readonly ICommunicationServer _communicationServer = CommunicationServer.GetServerInstance();
        private int _amountOfDisplayedValues;
        private Filterpair[] _filters;
        private string[] _mmdTexts;
        private string[] _registerTexts;
        private Register[] _registers;
        private List<int>[] _measurements;
        private int[] _origins;
        private List<int> _polledRows = new List<int>();
        private List<string> _writeCommands;
        private string _pollingBuffer = "";
        private bool _enableSlider = false;
        private bool _enableAllUIElements = true;

        public event Action DeactivateOtherTabs;
        public event Action ActivateOtherTabs;
        /// <summary>
        /// Row, whether its origin slider is enabled, and the largest origin it can take.
        /// </summary>
        public event Action<int, bool, int> UpdateSlider;

        /// <summary>
        /// The chart points of each row: Key is the time in ms, Value the filtered value.
        /// </summary>
        public ObservableCollection<KeyValuePair<int, int>>[] DisplayedMeasurements { get; private set; }
        public string[] DisplayPureValue { get; private set; }
        public int TimeStepwidth { get; set; }
        public bool UnsavedChanges { get; private set; }

        public bool EnableSlider
        {
            get { return _enableSlider; }
            set { _enableSlider = value; OnPropertyChanged(); }
        }

        public bool EnableAllUIElements
        {
            get { return _enableAllUIElements; }
            set { _enableAllUIElements = value; OnPropertyChanged(); }
        }

        /// <summary>
        /// The filter array is the view's own; its entries are read by index whenever a row is
        /// recomputed.
        /// </summary>
        public void SetInitialValues(int amountOfMeasurements, int amountOfDisplayedValues, Filterpair[] filters)
        {
            _amountOfDisplayedValues = amountOfDisplayedValues;
            _filters = filters;
            _mmdTexts = new string[amountOfMeasurements];
            _registerTexts = new string[amountOfMeasurements];
            _registers = new Register[amountOfMeasurements];
            _measurements = new List<int>[amountOfMeasurements];
            _origins = new int[amountOfMeasurements];
            DisplayedMeasurements = new ObservableCollection<KeyValuePair<int, int>>[amountOfMeasurements];
            DisplayPureValue = new string[amountOfMeasurements];
        }

        public void InitiateMeasurement(int row)
        {
            _measurements[row] = new List<int>();
            DisplayedMeasurements[row] = new ObservableCollection<KeyValuePair<int, int>>();
            DisplayPureValue[row] = "";
            _mmdTexts[row] = "";
            _registerTexts[row] = "";
        }

        /// <summary>
        /// True once the row's MMD and register are complete and the active register image has that
        /// register; the label names the register or says what is missing.
        /// </summary>
        public bool NewAddressEntry(int row, string addressPart, string text, out string label)
        {
            if (addressPart == "mmd")
                _mmdTexts[row] = text;
            else
                _registerTexts[row] = text;
            _registers[row] = null;

            if (_mmdTexts[row].Length != 2 || _registerTexts[row].Length != 4)
            {
                label = incompleteAddress;
                return false;
            }
            try
            {
                _registers[row] = ApplicationMenuViewModel.SelectedPHY.ActivePRI.GetRegByAddress(new HexVal_2Byte(_registerTexts[row]), new HexVal_1Byte(_mmdTexts[row]));
            }
            catch (ArgumentException e)
            {
                label = e.Message;
                return false;
            }
            label = _registers[row] == null ? "The register image has no register at this address" : "Register " + _registers[row].Acronym;
            return _registers[row] != null;
        }

        /// <summary>
        /// Polls the rows with a valid address; earlier measurements are dropped.
        /// </summary>
        public void StartMeasurement()
        {
            _polledRows = Enumerable.Range(0, _registers.Length).Where(row => _registers[row] != null).ToList();
            if (_polledRows.Count == 0)
                return;
            _pollingBuffer = "";
            for (int row = 0; row < _measurements.Length; row++)
            {
                _measurements[row].Clear();
                UpdateDisplayValues(row, 0);
            }
            EnableAllUIElements = false;
            EnableSlider = false;
            DeactivateOtherTabs?.Invoke();
            _communicationServer.InvokeRegisterPolling(ApplicationMenuViewModel.SelectedPHY.PhyIDInNumberFormat.DeciVal, TimeStepwidth,
                _polledRows.ConvertAll(row => _registers[row].RegisterFormat), _polledRows.ConvertAll(row => _registers[row].MMDValueInHexValFormat),
                _writeCommands, PollingResponse);
        }

        /// <summary>
        /// Receives raw serial chunks: one line a step, the polled registers' values as four hex
        /// digits separated by a space, in the order they were asked for.
        /// </summary>
        private void PollingResponse(string chunk)
        {
            lock (_measurements)
            {
                _pollingBuffer += chunk;
                int end;
                while ((end = _pollingBuffer.IndexOf('\n')) >= 0)
                {
                    string[] values = _pollingBuffer.Substring(0, end).Trim().Split(' ');
                    _pollingBuffer = _pollingBuffer.Substring(end + 1);
                    if (values.Length != _polledRows.Count)
                    {
                        Logger.LogMessage(logLevel.Error, "Polling answer does not fit the polled registers: " + string.Join(" ", values));
                        continue;
                    }
                    for (int i = 0; i < values.Length; i++)
                        _measurements[_polledRows[i]].Add(Convert.ToInt32(values[i], 16));
                    UnsavedChanges = true;
                }
            }
            MainWindowViewModel._mainthread.BeginInvoke(new Action(() =>
                _polledRows.ForEach(row => UpdateDisplayValues(row, LargestOrigin(row)))));
        }

        private int LargestOrigin(int row)
        {
            lock (_measurements)
                return Math.Max(0, _measurements[row].Count - _amountOfDisplayedValues);
        }

        public void StopMeasurement()
        {
            _communicationServer.EndPolling();
            ActivateOtherTabs?.Invoke();
            EnableAllUIElements = true;
            EnableSlider = true;
            for (int row = 0; row < _measurements.Length; row++)
                UpdateSlider?.Invoke(row, true, LargestOrigin(row));
        }

        public void UpdateDisplayingFilter(int row)
        {
            UpdateDisplayValues(row, _origins[row]);
        }

        /// <summary>
        /// Shows the row's values from origin on, each cut to the row's bitfield filter (MSB..LSB).
        /// </summary>
        public void UpdateDisplayValues(int row, int origin)
        {
            _origins[row] = origin;
            List<int> shown;
            lock (_measurements)
                shown = _measurements[row].Skip(origin).Take(_amountOfDisplayedValues).ToList();
            int bits = _filters[row].MSB - _filters[row].LSB + 1;
            DisplayedMeasurements[row].Clear();
            for (int i = 0; i < shown.Count; i++)
                DisplayedMeasurements[row].Add(new KeyValuePair<int, int>((origin + i) * TimeStepwidth, (shown[i] >> _filters[row].LSB) & ((1 << bits) - 1)));
            DisplayPureValue[row] = string.Join("\n", shown.Select(value => value.ToString("X4")));
            OnPropertyChanged(nameof(DisplayPureValue));
        }

        /// <summary>
        /// Writes every row's address and measurements as text.
        /// </summary>
        public void SaveMeasurements(string path)
        {
            List<string> lines = new List<string> { "Time step width: " + TimeStepwidth };
            lock (_measurements)
            {
                for (int row = 0; row < _measurements.Length; row++)
                {
                    if (_measurements[row].Count == 0)
                        continue;
                    lines.Add($"Measurement {row}: MMD {_mmdTexts[row]} register {_registerTexts[row]}");
                    lines.Add(string.Join(" ", _measurements[row].Select(value => value.ToString("X4"))));
                }
            }
            File.WriteAllLines(path, lines);
            UnsavedChanges = false;
        }

        /// <summary>
        /// Loads a recipe through its dialog; its commands' transmission messages are sent as write
        /// commands with the next polling request.
        /// </summary>
        public void LoadScript()
        {
            Recipe script = new Recipe(MainWindowViewModel._recipeDirectoryPath, ApplicationMenuViewModel.SelectedPHY.PhyIDInNumberFormat);
            script.LoadRecipe();
            _writeCommands = script.RecipeFormatCommands.ConvertAll(command => command.Command.TransmissionMessage);
        }

        public void UnloadScript()
        {
            _writeCommands = null;
        }

        public event PropertyChangedEventHandler PropertyChanged;
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
