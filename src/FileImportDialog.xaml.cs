/*
 * A modal window in which the user picks one import filter from the list lbImportModules. The
 * constructor sets ImportFilters, a dependency-property collection, to an empty collection. OK
 * accepts only when an item is selected, setting DialogResult to true and closing. With nothing
 * selected, it shows a warning task dialog and gives the list a thick orange-red border. Cancel
 * sets DialogResult to false, and after the window closes, Selected returns the chosen item.
 */
namespace View3DStructures {
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media;
    using System.Collections.ObjectModel;
    using Microsoft.WindowsAPICodePack.Shell;
    using Microsoft.WindowsAPICodePack.Dialogs;

    /// <summary>
    /// The dialog for choosing what type of filter you want to use for a certain file
    /// </summary>
    public partial class FileImportDialog : System.Windows.Window {
        /// <summary>
        /// The registered default is null, so each instance gets its own empty collection from the
        /// constructor.
        /// </summary>
        public static readonly DependencyProperty ImportFiltersProperty = DependencyProperty.Register(
            "ImportFilters",
            typeof(ObservableCollection<ImportFilterDescription>), typeof(FileImportDialog),
            new UIPropertyMetadata(null));

        public FileImportDialog() {
            InitializeComponent();
            // Insert code required on object creation below this point.
            ImportFilters = new ObservableCollection<ImportFilterDescription>();
        }

        /// <summary>
        /// Available import filters after initial "sorting out".
        /// </summary>
        public ObservableCollection<ImportFilterDescription> ImportFilters {
            get { return (ObservableCollection<ImportFilterDescription>)GetValue(ImportFiltersProperty); }
            set { SetValue(ImportFiltersProperty, value); }
        }

        void buttonOk_Click(object sender, RoutedEventArgs e) {
            if (lbImportModules.SelectedItem == null) {
                TaskDialog dialog = new TaskDialog() {
                    Caption = "Type was not selected",
                    Text = "The type of the data file has not been chosen yet. Please select or cancel.",
                    InstructionText = "Complete your selection",
                    Icon = TaskDialogStandardIcon.Warning,
                    StandardButtons = TaskDialogStandardButtons.Ok
                };
                // The window stays open with DialogResult unset, so the user can still pick an
                // item or cancel.
                dialog.Show();
                lbImportModules.BorderBrush = Brushes.OrangeRed;
                lbImportModules.BorderThickness = new Thickness(2);
            } else {
                // When the window was opened with ShowDialog, that call returns this value.
                DialogResult = true;
                Close();
            }
        }

        /// <summary>
        /// What was selected
        /// </summary>
        public ImportFilterDescription Selected {
            // Null when no item is selected, so read it only after the dialog returned true.
            get { return (ImportFilterDescription)lbImportModules.SelectedItem; }
        }

        void buttonCancel_Click(object sender, RoutedEventArgs e) {
            DialogResult = false;
            Close();

        }
    }
}
