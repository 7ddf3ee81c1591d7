/*
 * Computes one file hash on a BackgroundWorker and publishes it as an uppercase hex string,
 * together with progress and a busy flag. Compute resets the algorithm, marks the model busy and
 * starts the worker. DoWork streams the file through the algorithm in fixed-size blocks and
 * reports progress. The completion handler stores the result only on success and clears IsBusy in
 * every case. Each change is raised through PropertyChanged so an owner can react.
 */
using System.IO;
using System.Security.Cryptography;
using System.ComponentModel;
using System.Text;

namespace HashCalculator {
    class HashModel : INotifyPropertyChanged {
        const int size = 0x1000;
        public HashModel(HashAlgorithm algorithm, string name) {
            Name = name;
            Algorithm = algorithm;

            worker.DoWork += (s, e) => e.Result = BytesToStr(ComputeHash(algorithm, e.Argument as string, worker, e));
            worker.ProgressChanged += (s, e) => DonePercent = e.ProgressPercentage;
            worker.RunWorkerCompleted += (s, e) => {
                if (e.Error == null && !e.Cancelled) {
                    Result = e.Result as string;
                }
                IsBusy = false;
            };
        }

        public HashAlgorithm Algorithm {get; private set;}
        public string Name { get; set; }
        public string Result {
            get { return result; }
            set {
                result = value;
                OnPropertyChanged("Result");
            }
        }
        public double DonePercent {
            get { return donePercent; }
            set {
                donePercent = value;
                OnPropertyChanged("DonePercent");
            }
        }

        string result;
        double donePercent;
        bool isBusy;

        BackgroundWorker worker = new BackgroundWorker() { WorkerReportsProgress = true, WorkerSupportsCancellation = true};

        public void Compute(string filePath) {
            // Initialize resets any state left by a previous run, since the worker reuses the same
            // algorithm instance.
            Algorithm.Initialize();
            IsBusy = true;
            worker.RunWorkerAsync(filePath);
        }
        public void Cancel() {
            // IsBusy stays set until the worker has ended, so Compute cannot restart it before.
            worker.CancelAsync();
        }
        public void Clear() {
            Result = null;
            DonePercent = 0;
        }
        public bool IsBusy {
            get {
                return isBusy;
            }
            private set {
                isBusy = value;
                OnPropertyChanged("IsBusy");
            }
        }

        protected virtual void OnPropertyChanged(string propertyName) {
            if (PropertyChanged != null) {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        string BytesToStr(byte[] bytes) {
            StringBuilder builder = new StringBuilder();
            for (int i = 0; i < bytes.Length; i++) {
                // Writes two uppercase hex digits per byte, so { 0x0A, 0xFF } gives "0AFF".
                builder.AppendFormat("{0:X2}", bytes[i]);
            }
            return builder.ToString();
        }

        byte[] ComputeHash(HashAlgorithm hashAlgorithm, string path, BackgroundWorker worker, DoWorkEventArgs e) {
            using (Stream stream = new FileStream(path, FileMode.Open, FileAccess.Read)) {
                long fileSize = new FileInfo(path).Length;
                byte[] buffer = new byte[size];
                int read = stream.Read(buffer, 0, size);
                int lastP = 0;
                // Only full 4096-byte blocks go through TransformBlock; the first shorter read,
                // possibly zero bytes, ends the loop and becomes the final block. For a 10000-byte
                // file, two reads of 4096 are transformed and the remaining 1808 bytes go to
                // TransformFinalBlock.
                while (read >= size) {
                    if (worker.CancellationPending) {
                        e.Cancel = true;
                        return null;
                    }
                    hashAlgorithm.TransformBlock(buffer, 0, read, buffer, 0);
                    int p = (int)(stream.Position * 100 / fileSize);
                    // Progress is reported only after it climbs at least two points past the last
                    // report. In the 10000-byte example p is 40 and then 81, both reported, and
                    // 100 is reported after the loop.
                    if (p > lastP + 1) {
                        worker.ReportProgress(p);
                        lastP = p;
                    }
                    read = stream.Read(buffer, 0, size);
                }
                worker.ReportProgress(100);
                hashAlgorithm.TransformFinalBlock(buffer, 0, read);                
                return hashAlgorithm.Hash;
            }
        }
    }
}
