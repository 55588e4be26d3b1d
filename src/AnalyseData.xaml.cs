/*
 * A dialog that edits the DataAnalysisOptions object a caller assigns to DaOptions, which must be
 * set before Update or Refresh runs because both dereference it. Update copies the stored options
 * into the controls, and Refresh copies the controls back, parsing the numeric text boxes and
 * returning false if any parse fails. OK closes the dialog with a true result only after a
 * successful Refresh, while Cancel closes it without reading the controls. The two centering check
 * boxes are kept mutually exclusive by their Checked handlers.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace View3DStructures
{
    /// <summary>
    /// Interaction logic for AnalyseData.xaml
    /// </summary>
    public partial class AnalyseData : Window
    {
        /// <summary>
        /// Contructor
        /// </summary>
        public AnalyseData()
        {
            // Must run before any named control is touched, since it creates the combo boxes and
            // text boxes used below.
            InitializeComponent();

            // Each combo box starts on the first entry of its method list.
            cbProcessing.ItemsSource = ProcessingMethod.GetAllMethods();
            cbProcessing.SelectedIndex = 0; //Default selection

            cbPostProcessing.ItemsSource = PostprocessingMethod.GetAllMethods();
            cbPostProcessing.SelectedIndex = 0; //Default selection
        }

        /// <summary>
        /// Updates UI to reflect data in DaOptions
        /// </summary>
        public void Update()
        {
            // A null stored method falls back to the first list entry; otherwise the combo box
            // selects the entry matching the stored object.
            if (DaOptions.Method == null)
                cbProcessing.SelectedIndex = 0;
            else
                cbProcessing.SelectedValue = DaOptions.Method;
            if (DaOptions.MethodPost == null)
                cbPostProcessing.SelectedIndex = 0;
            else
                cbPostProcessing.SelectedValue = DaOptions.MethodPost;

            cbCenterParticles.IsChecked = DaOptions.IsCenterParticles;
            cbCenterBoundingBox.IsChecked = DaOptions.IsCenteringBoundingBox;

            cbFiltering.IsChecked = DaOptions.IsFiltering;

            // Indices 0, 1 and 2 map to the X, Y and Z selection check boxes, so IsCondition needs
            // at least three elements.
            cbSelectionStageX.IsChecked = DaOptions.IsCondition[0];
            cbSelectionStageY.IsChecked = DaOptions.IsCondition[1];
            cbSelectionStageZ.IsChecked = DaOptions.IsCondition[2];

            cbColorRange.IsChecked = DaOptions.IsColorRange;

            tbColorMin.Text = DaOptions.ColorRangeMin.ToString();
            tbColorMax.Text = DaOptions.ColorRangeMax.ToString();

            // Written after the processing selection is set, so that
            // cbProcessing_SelectionChanged, which overwrites this text with the method's default
            // when it fires, does not replace the stored parameters.
            tbProcessingParameters.Text = DaOptions.ProcessingParameters;

            tbMinX.Text = DaOptions.Min[0].ToString();
            tbMinY.Text = DaOptions.Min[1].ToString();
            tbMinZ.Text = DaOptions.Min[2].ToString();

            tbMaxX.Text = DaOptions.Max[0].ToString();
            tbMaxY.Text = DaOptions.Max[1].ToString();
            tbMaxZ.Text = DaOptions.Max[2].ToString();

            tbFilterMin.Text = DaOptions.FilterMin.ToString();
            tbFilterMax.Text = DaOptions.FilterMax.ToString();

            tbScaling.Text = DaOptions.Scaling.ToString();
        }

        /// <summary>
        /// Updates DaOptions to reflect data in UI
        /// </summary>
        public bool Refresh()
        {
            // The as cast yields null when nothing is selected, and that null is stored unchanged.
            ProcessingMethod method = cbProcessing.SelectedItem as ProcessingMethod;
            DaOptions.Method = method;

            PostprocessingMethod methodPost = cbPostProcessing.SelectedItem as PostprocessingMethod;
            DaOptions.MethodPost = methodPost;

            // IsChecked is a nullable bool, so comparing with true turns an indeterminate or null
            // state into false.
            DaOptions.IsCenterParticles = cbCenterParticles.IsChecked == true;
            DaOptions.IsCenteringBoundingBox = cbCenterBoundingBox.IsChecked == true;

            DaOptions.IsCondition[0] = cbSelectionStageX.IsChecked == true;
            DaOptions.IsCondition[1] = cbSelectionStageY.IsChecked == true;
            DaOptions.IsCondition[2] = cbSelectionStageZ.IsChecked == true;

            DaOptions.ProcessingParameters = tbProcessingParameters.Text.Trim();

            DaOptions.IsFiltering = cbFiltering.IsChecked == true;

            DaOptions.IsColorRange = cbColorRange.IsChecked == true;


            // Fields are parsed in order and the first failure stops the rest; for example, if
            // tbMaxX holds "abc", Min[0..2] and every option above are already written, while Max,
            // the filter, scaling and colour values keep their previous values.
            try
            {
                DaOptions.Min[0] = double.Parse(tbMinX.Text);
                DaOptions.Min[1] = double.Parse(tbMinY.Text);
                DaOptions.Min[2] = double.Parse(tbMinZ.Text);

                DaOptions.Max[0] = double.Parse(tbMaxX.Text);
                DaOptions.Max[1] = double.Parse(tbMaxY.Text);
                DaOptions.Max[2] = double.Parse(tbMaxZ.Text);

                DaOptions.FilterMin = double.Parse(tbFilterMin.Text);
                DaOptions.FilterMax = double.Parse(tbFilterMax.Text);

                DaOptions.Scaling = double.Parse(tbScaling.Text);

                DaOptions.ColorRangeMin = double.Parse(tbColorMin.Text);
                DaOptions.ColorRangeMax = double.Parse(tbColorMax.Text);
            }
            catch (Exception)
            {
                // Returning false keeps the dialog open so the input can be corrected.
                MessageBox.Show("Your input is not a number", "Please re-check your input",
                                MessageBoxButton.OK, MessageBoxImage.Exclamation);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Called when Ok is pressed
        /// </summary>
        private void buttonOk_Click(object sender, RoutedEventArgs e)
        {
            if (Refresh())
            {
                // Only reached when every field parsed.
                this.DialogResult = true;
                this.Close();
            }
        }

        /// <summary>
        /// Called when Cancel is pressed
        /// </summary>
        private void buttonCancel_Click(object sender, RoutedEventArgs e)
        {
            // Refresh is not called here, so DaOptions keeps whatever it held, including any
            // values a failed OK attempt already wrote.
            this.DialogResult = false;
            this.Close();
        }


        /// <summary>
        /// Null until the caller assigns it.
        /// </summary>
        DataAnalysisOptions daOptions = null;

        /// <summary>
        /// Gets or sets the Data Analysis Options
        /// </summary>
        public DataAnalysisOptions DaOptions
        {
            get { return daOptions; }
            set { daOptions = value; }
        }
        
        

        /// <summary>
        /// Registered as a dependency property so the XAML can bind to the message; it defaults to
        /// an empty string.
        /// </summary>
        public static readonly DependencyProperty ParticleSetMessageProperty = 
            DependencyProperty.Register("ParticleSetMessage",
                                        typeof(string),
                                        typeof(AnalyseData),
                                        new UIPropertyMetadata(string.Empty));

        /// <summary>
        /// Gets or sets the Message shown on screen
        /// </summary>
        public string ParticleSetMessage
        {
            get { return (string)GetValue(ParticleSetMessageProperty); }
            set { SetValue(ParticleSetMessageProperty, value); }
        }

        private void cbProcessing_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Enables parameter entry only for methods that accept parameters, shows the parameter
            // description, and resets the text to the method's default.
            tbProcessingParameters.IsEnabled = (cbProcessing.SelectedItem as ProcessingMethod).AcceptsParameters;
            tbParameterInfo.Text = (cbProcessing.SelectedItem as ProcessingMethod).Parameter;
            tbProcessingParameters.Text = (cbProcessing.SelectedItem as ProcessingMethod).ParameterDefault; 
        }

        /// <summary>
        /// Checking one centering option clears the other; clearing raises no Checked event, so the
        /// two handlers cannot trigger each other in a loop.
        /// </summary>
        private void cbCenterParticles_Checked(object sender, RoutedEventArgs e)
        {
            if (cbCenterBoundingBox.IsChecked == true)
                cbCenterBoundingBox.IsChecked = false;
        }

        private void cbCenterBoundingBox_Checked(object sender, RoutedEventArgs e)
        {
            if (cbCenterParticles.IsChecked == true)
                cbCenterParticles.IsChecked  = false;
        }
    }
}
