/*
 * Creates the view model when the window loads, wires its browse request to a file dialog, and
 * accepts a file path from the command line or from drag and drop.
 */
using System.Windows;
using System.Windows.Controls;

using System;
using Microsoft.Win32;

namespace HashCalculator {
    public partial class MainWindow : Window {
        public MainWindow() {
            InitializeComponent();
        }

        HashCalculatorViewModel vm;

        private void Window_Loaded(object sender, RoutedEventArgs e) {
            vm = new HashCalculatorViewModel();
            vm.BrowseExecuted += (s, ev) => {
                OpenFileDialog fd = new OpenFileDialog();
                fd.Filter = "All files (*.*)|*.*";
                if (fd.ShowDialog() == true && fd.FileName.Length != 0) {
                    vm.FilePath = fd.FileName;
                }
            };
            DataContext = vm;

            string[] args = Environment.GetCommandLineArgs();
            // args[0] is the program itself, so a first argument is taken as the file and hashed
            // at once. Compute clears FilePath if that file does not exist.
            if (args.Length > 1) {
                vm.FilePath = args[1];
                vm.ComputeCommand.Execute(null);
            }
        }

        private void Window_DragEnter(object sender, DragEventArgs e) {
            if (e.Data.GetDataPresent(DataFormats.FileDrop)) {
                e.Effects = DragDropEffects.Copy;
                if (sender is TextBox) {
                    textBoxFilePath.IsHitTestVisible = false;
                }
            } else {
                e.Effects = DragDropEffects.None;
            }
        }

        private void Window_Drop(object sender, DragEventArgs e) {
            // Restores the hit testing switched off in Window_DragEnter. Only the first dropped
            // file is used, and it is not hashed until Compute runs.
            textBoxFilePath.IsHitTestVisible = true;

            string[] files = e.Data.GetData(DataFormats.FileDrop) as string[];
            if (files != null && files.Length > 0) {
                vm.FilePath = files[0];
            }
        }
    }
}
