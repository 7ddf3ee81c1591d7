/*
 * Drives the hash window by holding one HashModel each for SHA1, MD5 and CRC32, running them on
 * the chosen file and exposing their joined results, a busy flag and a progress value for binding.
 * Each model's PropertyChanged goes through model_PropertyChanged, which re-raises the aggregate
 * properties and invalidates command state, so buttons follow the background workers. Each command
 * pairs an action with a CanExecute predicate built from FilePath, IsBusy and the models' results.
 * Browsing is handed to the view through BrowseExecuted.
 */
using System.IO;
using System.Windows;
using System.Windows.Input;
using System;
using System.ComponentModel;
using System.Security.Cryptography;
using System.Collections.Generic;
using System.Linq;
using HashCalculator.HashFunctions;

namespace HashCalculator {
    class HashCalculatorViewModel : INotifyPropertyChanged {

        public IEnumerable<HashModel> Models { get; private set; }

        public HashCalculatorViewModel() {
            ComputeCommand = new DelegateCommand(Compute, CanCompute);
            CancelCommand = new DelegateCommand(Cancel, CanCancel);
            CopyCommand = new DelegateCommand(Copy, CanCopy);
            BrowseCommand = new DelegateCommand(Browse, CanBrowse);
            HashModel sha1 = new HashModel(new SHA1Managed(), "SHA1");
            sha1.PropertyChanged += model_PropertyChanged;
            HashModel md5 = new HashModel(new MD5CryptoServiceProvider(), "MD5");
            md5.PropertyChanged += model_PropertyChanged;
            HashModel crc32 = new HashModel(new CRC32(), "CRC32");
            crc32.PropertyChanged += model_PropertyChanged;
            Models = new HashModel[] { sha1, md5, crc32 };
        }

        /// <summary>
        /// When any model starts or stops, the aggregate Result and IsBusy change too.
        /// InvalidateRequerySuggested makes WPF re-run CanCompute, CanCancel, CanCopy and
        /// CanBrowse.
        /// </summary>
        void model_PropertyChanged(object sender, PropertyChangedEventArgs e) {
            if (e.PropertyName == "IsBusy") {
                OnPropertyChanged("Result");
                OnPropertyChanged("IsBusy");
                CommandManager.InvalidateRequerySuggested();
            }

            var hashModel = sender as HashModel;
            // Only the SHA1 model feeds the progress bar; its DonePercent runs 0 to 100 and is
            // scaled to 0..1, so 40 becomes 0.4.
            if (hashModel?.Algorithm is SHA1Managed) {
                ProgressValue = hashModel.DonePercent / 100;
            }
        }

        string filePath;
        public string FilePath {
            get { return filePath; }
            set {
                filePath = value;
                OnPropertyChanged("FilePath");
                CommandManager.InvalidateRequerySuggested();
            }
        }

        public bool IsBusy {
            get {
                return Models.Any(m => m.IsBusy);
            }
        }

        /// <summary>
        /// Gives one line per model in Models order, such as "SHA1: &lt;hex&gt;". A model without a
        /// result shows nothing after the colon, because string.Format writes a null argument as
        /// empty.
        /// </summary>
        public string Result { 
            get {
                return string.Join(Environment.NewLine, Models.Select(m => string.Format("{0}: {1}", m.Name, m.Result)).ToArray());
            }
        }

        double progressValue;
        public double ProgressValue {
            get { return progressValue; }
            private set {
                progressValue = value;
                OnPropertyChanged("ProgressValue");
            }
        }
        
        #region Commands

        #region ComputeCommand
        public DelegateCommand ComputeCommand { get; private set; }
        private void Compute(object o) {
            // A path that no longer exists is cleared instead of hashed, which also disables
            // Compute until a new file is chosen. Old results are cleared in both cases, and new
            // ones are filled in as each worker completes.
            if (File.Exists(filePath)) {                
                foreach (HashModel m in Models) {
                    m.Compute(filePath);
                }
            } else {
                FilePath = null;
            }
            Clear();
        }
        private bool CanCompute(object o) { 
            return FilePath != null && File.Exists(FilePath) && !IsBusy;
        }
        #endregion

        #region CancelCommand
        public DelegateCommand CancelCommand { get; private set; }
        private void Cancel(object o) {
            foreach (HashModel m in Models) {
                m.Cancel();
            }
            Clear();
        }
        private bool CanCancel(object o) {
            return IsBusy;
        }
        #endregion

        #region CopyCommand
        public DelegateCommand CopyCommand { get; private set; }
        private void Copy(object o) {
            Clipboard.SetText(Result);
        }
        private bool CanCopy(object o) {
            // Clear sets each Result to null, and a model gets a new one only when its worker
            // finishes without error or cancellation.
            return Models.All(m => m.Result != null);
        }
        #endregion

        #region BrowseCommand
        public DelegateCommand BrowseCommand { get; private set; }
        private void Browse(object o) {
            // The view model opens no dialog itself; the window subscribes to BrowseExecuted and
            // sets FilePath.
            if (BrowseExecuted != null) {
                BrowseExecuted(this, EventArgs.Empty);
            }
        }
        private bool CanBrowse(object o) {
            return !IsBusy;
        }
        #endregion

        #endregion

        private void Clear() {
            foreach (HashModel m in Models) {
                m.Clear();
            }
            OnPropertyChanged("Result");
        }

        protected virtual void OnPropertyChanged(string propertyName) {
            if (PropertyChanged != null) {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public event EventHandler<EventArgs> BrowseExecuted;
    }
}
