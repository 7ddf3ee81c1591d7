using System;
using System.Collections.Concurrent;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Threading;
using HashCalculator.HashFunctions;
using Xunit;

namespace HashCalculator.Tests {
    /// <summary>
    /// Drives HashModel as HashCalculatorViewModel does: SHA1, MD5 and CRC32 over the same file.
    /// The expected digests come from .NET's SHA1 and MD5 and from zlib's crc32.
    /// </summary>
    public class HashModelTests : IDisposable {
        readonly string path = Path.GetTempFileName();

        public void Dispose() {
            File.Delete(path);
        }

        static HashModel[] Models() {
            return new HashModel[] {
                new HashModel(new SHA1Managed(), "SHA1"),
                new HashModel(new MD5CryptoServiceProvider(), "MD5"),
                new HashModel(new CRC32(), "CRC32")
            };
        }

        /// <summary>
        /// Several 4096-byte blocks plus a tail, an empty file (the block loop is skipped) and an
        /// exact multiple of 4096 bytes (a zero-byte final block).
        /// </summary>
        [Theory]
        [InlineData(3 * 4096 + 100, "D8327AB4")]
        [InlineData(0, "00000000")]
        [InlineData(2 * 4096, "FE7C712F")]
        public void HashesAFile(int length, string crc32) {
            byte[] bytes = Enumerable.Range(0, length).Select(i => (byte)(i % 251)).ToArray();
            File.WriteAllBytes(path, bytes);
            string[] expected = { Convert.ToHexString(SHA1.HashData(bytes)), Convert.ToHexString(MD5.HashData(bytes)), crc32 };
            HashModel[] models = Models();
            for (int i = 0; i < models.Length; i++) {
                Run(models[i], path);
                Assert.Equal(expected[i], models[i].Result);
                Assert.Equal(100, models[i].DonePercent);
            }
        }

        [Fact]
        public void ASecondRunOnTheSameModelGivesTheSameDigest() {
            File.WriteAllText(path, "123456789");
            foreach (HashModel model in Models()) {
                Run(model, path);
                string first = model.Result;
                Run(model, path);
                Assert.Equal(first, model.Result);
            }
        }

        /// <summary>
        /// A run cancelled at once on a large file and a run on a missing file both end with no
        /// Result and IsBusy false.
        /// </summary>
        [Fact]
        public void ACancelledOrFailedRunLeavesNoResult() {
            using (FileStream stream = File.OpenWrite(path)) {
                stream.SetLength(64 << 20);
            }
            HashModel cancelled = new HashModel(new SHA1Managed(), "SHA1");
            Run(cancelled, path, true);
            HashModel failed = new HashModel(new SHA1Managed(), "SHA1");
            Run(failed, path + ".missing");
            Assert.Null(cancelled.Result);
            Assert.Null(failed.Result);
        }

        /// <summary>
        /// Starts the model, cancels it at once if asked, and waits until its worker has ended:
        /// the worker's completed handler clears IsBusy, so a run that does not end with IsBusy
        /// false fails here. A cancelled model stays busy until then, so Compute cannot start it
        /// again while its worker still runs.
        /// </summary>
        static void Run(HashModel model, string file, bool cancel = false) {
            ManualResetEventSlim ended = new ManualResetEventSlim();
            PropertyChangedEventHandler handler = (s, e) => {
                if (e.PropertyName == "IsBusy" && !model.IsBusy) {
                    ended.Set();
                }
            };
            model.PropertyChanged += handler;
            SynchronizationContext previous = SynchronizationContext.Current;
            SynchronizationContext.SetSynchronizationContext(dispatcher);
            model.Compute(file);
            SynchronizationContext.SetSynchronizationContext(previous);
            bool busy = true;
            if (cancel) {
                // Holds the dispatcher, so the worker's completed handler waits behind it.
                ManualResetEventSlim held = new ManualResetEventSlim();
                dispatcher.Post(_ => held.Wait(), null);
                model.Cancel();
                busy = model.IsBusy;
                held.Set();
            }
            Assert.True(ended.Wait(TimeSpan.FromSeconds(30)));
            model.PropertyChanged -= handler;
            Assert.True(busy);
        }

        static readonly SerialContext dispatcher = new SerialContext();

        /// <summary>
        /// Runs the worker's progress and completed events one at a time and in order, as WPF's
        /// dispatcher does, so that the last progress report is the last one seen.
        /// </summary>
        class SerialContext : SynchronizationContext {
            public SerialContext() {
                new Thread(() => {
                    foreach (var (callback, state) in queue.GetConsumingEnumerable()) {
                        callback(state);
                    }
                }) { IsBackground = true }.Start();
            }

            public override void Post(SendOrPostCallback d, object state) {
                queue.Add((d, state));
            }

            readonly BlockingCollection<(SendOrPostCallback, object)> queue = new BlockingCollection<(SendOrPostCallback, object)>();
        }
    }
}
