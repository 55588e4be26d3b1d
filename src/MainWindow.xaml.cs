/*
 * Hosts a WPF window that loads or imports 3D particle data, runs a configurable analysis over it
 * and shows the particles through a Direct3D 11 scene drawn into an image on the central canvas.
 * The camera is kept as two spherical angles and a radius; refreshScene turns them into a position
 * and a look vector aimed at the origin and asks for a redraw. The analysis runs on a worker task
 * through runStages, where selection, processing, filtering and post-processing each read and
 * write the per-particle Description, and NaN means the particle is left out. When the stages end,
 * updateScene rebuilds the scene's colour palette and items on the UI thread from pd and
 * AnalysisOptions. The scene and its image container are created when the window loads, recreated
 * when the scene options change and disposed when the window closes.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using SlimDX;
using System.Timers;
using System.Diagnostics;
using Microsoft.WindowsAPICodePack.Shell.PropertySystem;
using Microsoft.WindowsAPICodePack.Shell;
using Microsoft.WindowsAPICodePack.Dialogs;
using Microsoft.WindowsAPICodePack.Taskbar;
using System.IO;
using SlimDX.Direct3D11;

namespace View3DStructures
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        #region members

        /// <summary>
        /// Conversion factor for RAD to DEG.
        /// </summary>
        private const double degByRad = 360 / (2 * Math.PI);

        /// <summary>
        /// View data (polar coordinates).
        /// </summary>
        private ViewData viewData = new ViewData();

        /// <summary>
        /// Current camera position
        /// </summary>
        private double[] camPoint = new double[3];

        /// <summary>
        /// Current camera look vector.
        /// </summary>
        private double[] lookDirection = new double[3];

        /// <summary>
        /// Image source that shows the Direct3D 11 output; it is wired to scene for the device, the
        /// render callback and the pixel size, and it is disposed and rebuilt together with scene.
        /// </summary>
        private DX11Image D3DImageContainer;

        /// <summary>
        /// Controls data analysis.
        /// </summary>
        private DataAnalysisOptions AnalysisOptions
            = new DataAnalysisOptions
            {
                IsCenterParticles = true,
                MethodPost = PostprocessingMethod.GetAllMethods()[1],
                Method = ProcessingMethod.GetAllMethods()[0],
            };

        /// <summary>
        /// Token handed to the analysis task when it is created; a new one is made for every run.
        /// </summary>
        private System.Threading.CancellationToken stagesCancellationToken;
        private Stopwatch stopwatch;
        /// <summary>
        /// Direct3D scene holding the camera options, the species palette and the particle items;
        /// null before the window has loaded and after it closes.
        /// </summary>
        private Scene scene;

        //used a s a lock for synchronization
        private object lockStageTask = new object();

        /// <summary>
        /// Whether the four arrow buttons on the canvas are visible; toggleHelpButtons flips it and
        /// sets the buttons to match, starting from visible.
        /// </summary>
        private bool helpButtons = true;
        /// <summary>
        /// One-shot timer started when the window loads; its first tick stops it and hides the
        /// arrow buttons.
        /// </summary>
        private Timer timerLoading;

        /// <summary>
        /// Mouse handling: Is camera movement currently in progress?
        /// </summary>
        private bool handleMouseMove = false;

        /// <summary>
        /// Canvas position where the right mouse button went down; mouse moves measure their offset
        /// from this fixed point, not from the previous move.
        /// </summary>
        private Point mousePosStart;
        /// <summary>
        /// Running total of mouse-wheel deltas.
        /// </summary>
        private double zp = 0;

        /// <summary>
        /// Particle set shared by the stages, dialogs and commands; null until a file is opened or
        /// data is imported, and replaced as a whole by either path.
        /// </summary>
        private ParticleData pd = null;
        /// <summary>
        /// Path that Save writes to; null or empty makes Save fall back to Save As.
        /// </summary>
        private string currentFileName = null;

        #endregion members

        public static RoutedCommand ImportData = new RoutedCommand("ImportData", typeof(MainWindow), new InputGestureCollection(new[] { new KeyGesture(Key.I, ModifierKeys.Control) }));
        public static RoutedCommand SetupCamera = new RoutedCommand("SetupCamera", typeof(MainWindow), new InputGestureCollection(new[] { new KeyGesture(Key.U, ModifierKeys.Control) }));
        public static RoutedCommand SavePNG = new RoutedCommand("SavePNG", typeof(MainWindow), new InputGestureCollection(new[] { new KeyGesture(Key.K, ModifierKeys.Control) }));
        public static RoutedCommand SavePNGHQ = new RoutedCommand("SavePNGHQ", typeof(MainWindow), new InputGestureCollection(new[] { new KeyGesture(Key.K, ModifierKeys.Alt) }));
        public static RoutedCommand ConfigureScene = new RoutedCommand();
        public static RoutedCommand DataAnalyse = new RoutedCommand("DataAnalyse", typeof(MainWindow), new InputGestureCollection(new[] { new KeyGesture(Key.A, ModifierKeys.Alt) }));

        /// <summary>
        /// Wires the load and closing handlers and sets the default view before
        /// InitializeComponent, so viewData already holds valid angles before any XAML element is
        /// created.
        /// </summary>
        public MainWindow()
        {
            stopwatch = new Stopwatch();
            Loaded += new RoutedEventHandler(MainWindow_Loaded);
            Closing += new System.ComponentModel.CancelEventHandler(MainWindow_Closing);
            resetViewData();
            InitializeComponent();
        }

        /// <summary>
        /// Default view: Phi and Theta both π/2 put the camera on the positive Y axis of the camera
        /// coordinates, 20 units from the origin.
        /// </summary>
        private void resetViewData()
        {
            viewData.Phi = Math.PI / 2;
            viewData.Theta = Math.PI / 2;
            viewData.Radius = 20;
        }

        /// <summary>
        /// Recalculate view information and refresh 3d scene contents.
        /// </summary>
        private void refreshScene()
        {
            //shortest path phi
            if (viewData.Phi > 2 * Math.PI) viewData.Phi -= 2 * Math.PI;
            // Together with the check above, brings Phi back into 0..2π by one full turn per call;
            // 2π + 0.1 becomes 0.1 and -0.2 becomes 2π - 0.2.
            if (viewData.Phi < 0) viewData.Phi += 2 * Math.PI;

            // Theta is held near the range 0..π: values above π are pulled to 3.141592 and values
            // below 0 to 1e-06, so a drag that pushes Theta to 3.2 lands at 3.141592.
            if (viewData.Theta > Math.PI) viewData.Theta = 3.141592;
            if (viewData.Theta < 0) viewData.Theta = 1e-06;

            // Lower limit on the camera distance; moveRadius allows 1, but this clamp raises
            // anything under 2 before the camera is placed.
            if (viewData.Radius < 2) viewData.Radius = 2;

            //calculate spherical coordinates

            double st = Math.Sin(viewData.Theta);
            double ct = Math.Cos(viewData.Theta);
            double sp = Math.Sin(viewData.Phi);
            double cp = Math.Cos(viewData.Phi);

            // Spherical to Cartesian conversion with Theta measured from the Z axis and Phi in the
            // X-Y plane; the defaults Phi = Theta = π/2 and r = 20 give about (0, 20, 0).
            camPoint[0] = viewData.Radius * st * cp;
            camPoint[1] = viewData.Radius * st * sp;
            camPoint[2] = viewData.Radius * ct;

            // The camera always looks through the origin: the look vector is the negated position,
            // e.g. (0, -20, 0) for the default view.
            lookDirection[0] = -camPoint[0];
            lookDirection[1] = -camPoint[1];
            lookDirection[2] = -camPoint[2];

            // Before the window has loaded there is no scene, so only the arrays change here.
            if (scene != null)
            {
                scene.Options.CamPos = camPoint;
                scene.Options.LookVec = lookDirection;
                // Asks the image container for a new frame with the updated camera.
                D3DImageContainer.RequestRender();
            }
        }

        #region open file + dataanalysis

        /// <summary>
        /// Starts the DataAnalysis Dialog
        /// </summary>
        public void DataAnalysis()
        {
            //show message box with nVerts and nFaces
            string ParticleSetMessage;
            int dim;
            double min;
            double max;

            // The analysis dialog needs particles; without any, the status bar says why and
            // nothing runs.
            if (pd == null)
            {
                //Warning!
                showDataInfo("Data analysis failed - no data found");
                return;
            }

            if (pd.Count == 0)
            {
                //Warning
                showDataInfo("No data (particles) found.");
                return;
            }

            ParticleSetMessage = string.Format("This particle set contains {0} particles", pd.Count);

            //bounding box of particles -> display
            for (dim = 0; dim < pd.Dimension; dim++)
            {
                // NaN in the option bounds means no range has been set for this dimension yet, so
                // it is seeded from the particle bounding box and kept for later runs; once set,
                // the stored values are shown instead.
                if (double.IsNaN(AnalysisOptions.Min[dim])
                    || double.IsNaN(AnalysisOptions.Max[dim]))
                {
                    AnalysisOptions.Min[dim] = min = pd.BoundaryBox.Min[dim];
                    AnalysisOptions.Max[dim] = max = pd.BoundaryBox.Max[dim];
                }
                else
                {
                    min = AnalysisOptions.Min[dim];
                    max = AnalysisOptions.Max[dim];
                }

                // Character code 120 + dim yields x, y and z for dimensions 0 to 2; the bounds are
                // printed with four significant digits.
                ParticleSetMessage += string.Format("\nDimension {0} \t " +
                                        "\t {1} -> \t [{2:g4}, {3:g4}]",
                                        dim,
                                        (dim <= 3) ? ("\"" + ((char)(120 + dim)).ToString() + "\"") : "",
                                        min,
                                        max);
            }

            // The dialog shows the particle summary and the current options; Update is called
            // after both are set.
            AnalyseData ad = new AnalyseData()
                {
                    ParticleSetMessage = ParticleSetMessage,
                };

            ad.DaOptions = AnalysisOptions;
            ad.Update();
            bool? d = ad.ShowDialog();
            
            // Only a confirmed dialog starts the stages; the task runs runStages off the UI
            // thread, and MainWindow_StagesFinished brings the result back.
            if (d == true)
            {

                //start the camputation
                this.stagesFinished += MainWindow_StagesFinished;
                stagesCancellationToken = new System.Threading.CancellationToken();
                var runStagesTask =
                        new System.Threading.Tasks.Task(
                        new Action(() => runStages()),
                        stagesCancellationToken
                        );

                runStagesTask.Start();

                // Progress and status are reset after the task has started; the worker's progress
                // updates go through the dispatcher and are applied after this handler returns.
                pgStatus.Value = 0;
                showDataInfo("Analysing particle data ...");
            }
        }

        /// <summary>
        /// Runs on the worker thread that raised stagesFinished; Dispatcher.Invoke moves the scene
        /// rebuild and the status updates onto the UI thread and blocks the worker until they are
        /// done.
        /// </summary>
        private void MainWindow_StagesFinished(object sender, EventArgs e)
        {
            this.Dispatcher.Invoke(new Action(() =>
            {
                updateScene();
                showDataInfo("Updating Scene finished");
                updatePgStatus(100);
            }));
        }

        /// <summary>
        /// Raised when all analysis stages are finished.
        /// </summary>
        private event EventHandler stagesFinished;

        /// <summary>
        /// Runs the individual stages in specific order.
        /// </summary>
        internal void runStages()
        {
            /* Stage 1: Selecting (mark particles of interest)
             * Stage 2: Analysis (reduce particles using analysis methods)
             * Stage 3: Filtering (appy filter)
             * Stage 4: Post processing
             */

            lock (lockStageTask)
            {
                // The lock keeps runs started from the dialog and from the combo box from working
                // on pd at once. Order matters: selection marks excluded particles with NaN,
                // processing overwrites Description only for the rest, filtering can add more NaN
                // marks, and post-processing derives the colour range and centring offset from
                // what survives.
                selectionStage();
                updatePgStatus(20);
                processingStage();
                updatePgStatus(40);
                filterStage();
                updatePgStatus(60);
                postProcessing();
                updatePgStatus(80);

                // Raised while the lock is still held; its handler rebuilds the scene on the UI
                // thread before the final progress update.
                stagesFinished(this, null);
                updatePgStatus(100);
            }
        }

        /// <summary>
        /// Callable from any thread: the value is passed into the dispatcher call and applied on
        /// the UI thread, which also mirrors it on the taskbar where that is supported.
        /// </summary>
        private void updatePgStatus(double val)
        {
            pgStatus.Dispatcher.Invoke(new Action<double>((v) =>
            {
                pgStatus.Value = v;
                if (TaskbarManager.IsPlatformSupported)
                {
                    TaskbarManager.Instance.SetProgressValue((int)v, 100);
                    // Above 99 the run is treated as complete and the taskbar progress indicator
                    // is removed.
                    if (v > 99)
                        TaskbarManager.Instance.SetProgressState(TaskbarProgressBarState.NoProgress);
                }
            }), new object[1] { val });
        }

        /// <summary>
        /// Shows a warning box from a worker thread by marshalling it to the UI thread; the call
        /// waits until the user closes the box.
        /// </summary>
        private void warningErrorThreadSafe(string Message, string Caption)
        {
            this.Dispatcher.Invoke(new Action<string, string>((m, c) =>
            {
                MessageBox.Show(m, c, MessageBoxButton.OK, MessageBoxImage.Warning);
            }), new object[] { Message, Caption });
        }

        /// <summary>
        /// Mark particles that match the selection criteria.
        /// </summary>
        internal void selectionStage()
        {
            /* IsCondition[i]
             * Min[i] ... minimum for dim i
             * Mux[i] ... maximum for dim i
             */

            for (int n = 0; n < pd.Count; n++)
            {
                // Each enabled dimension is checked in turn and the first range failure marks the
                // particle NaN and skips the rest. With X limited to [-1, 1], a particle at X =
                // 1.5 is marked and its Y and Z are not tested. Particles inside all enabled
                // ranges keep their current Description.
                Particle3D p = pd.GetParticle(n);

                if (AnalysisOptions.IsCondition[0])
                {
                    if (p.X < AnalysisOptions.Min[0] || p.X > AnalysisOptions.Max[0])
                    {
                        pd.SetParticleDescription(n, double.NaN);
                        continue;
                    }
                }
                if (AnalysisOptions.IsCondition[1])
                {
                    if (p.Y < AnalysisOptions.Min[1] || p.Y > AnalysisOptions.Max[1])
                    {
                        pd.SetParticleDescription(n, double.NaN);
                        continue;
                    }
                }
                if (AnalysisOptions.IsCondition[2])
                {
                    // This stage only ever writes NaN; later stages skip NaN particles, so a mark
                    // here removes the particle from processing, colouring and the scene.
                    if (p.Z < AnalysisOptions.Min[2] || p.Z > AnalysisOptions.Max[2])
                    {
                        pd.SetParticleDescription(n, double.NaN);
                    }
                }
            }
        }

        /// <summary>
        /// Process the particle data
        /// </summary>
        internal void processingStage()
        {
            // The method ID picks the quantity stored in Description; ID 0 and IDs outside 0 to 10
            // leave Description as it is.
            switch (AnalysisOptions.Method.ID)
            {
                case 0: //none
                    break;

                case 1: //Species
                    processingStageSpecies();
                    break;

                case 2: //Dim 0
                    processingStageDir(0);
                    break;

                case 3: //Dim 1
                    processingStageDir(1);
                    break;

                case 4: //Dim 2
                    processingStageDir(2);
                    break;
                // IDs 5 and 6 pass order 2 or 4 to the Legendre sum, IDs 7 and 8 order 4 or 6 to
                // the Steinhardt stage; IDs 9 and 10 classify particles, 10 with w4 added.
                case 5:
                    processingStageLocalAnisotropy(2); //p
                    break;
                case 6:
                    processingStageLocalAnisotropy(4); //p
                    break;
                case 7:
                    processingStageLocalSteinhardt(4); //l
                    break;
                case 8:
                    processingStageLocalSteinhardt(6); //l
                    break;
                case 9:
                    processingIdentifyParticles();
                    break;
                case 10:
                    processingIdentifyParticles(false);
                    break;
            }
        }

        /// <summary>
        /// Stores for each remaining particle the sum of LegendreP of order p, evaluated at the
        /// cosine of the second spherical coordinate of the distance vector to each neighbour other
        /// than itself.
        /// </summary>
        internal void processingStageLocalAnisotropy(int p)
        {
            /* description: \sum_{i=0}^{nNeighbor-1} Y_p(\theta_i,\phi_i) 
             * p ... spherical function parameter (order)
             */

            int nNeighbor = 6; //next neighbor

            // int.TryParse writes 0 when the text does not parse, so an unreadable parameter ends
            // up as 0 and is refused below.
            int.TryParse(AnalysisOptions.ProcessingParameters, out nNeighbor);
            // One extra slot because the particle's own index appears in its neighbour list; the
            // loop below skips it.
            pd.NextNeighbors = nNeighbor + 1;

            // The neighbour count plus one cannot exceed the particle count; this runs on the
            // worker thread, so the warning goes through warningErrorThreadSafe and Description is
            // left untouched.
            if (pd.NextNeighbors > pd.Count)
            {
                warningErrorThreadSafe("Not enough particles for data analysis nNeighbor="+nNeighbor,"Local Anisotropy failure");
                return;
            }

            // A count of 0 or 1 is refused, including the 0 left by a failed parse.
            if (nNeighbor <= 1)
            {
                warningErrorThreadSafe("Parameter not accepted nNeighbor=" + AnalysisOptions.ProcessingParameters, "Local Anisotropy failure");
                return;
            }

            for (int n = 0; n < pd.Count; n++)
            {
                //continue with next paerticle if this one is to be ignored
                if (double.IsNaN(pd.GetParticle(n).Description)) continue;

                //get next neihbors list for current particle
                int[] nlist = pd.GetNextNeighbors(n);
                
                //iterate over nlist, compute sum
                double sum = 0;
                double[] spC = new double[3]; //spherical coordinates.
                for (int m = 0; m < nlist.Length; m++)
                {
                    // The particle's own entry would give a zero-length distance vector with no
                    // direction, so it is skipped.
                    if (nlist[m] == n)
                        continue;

                    Sphericals.getSphericalCoordinates(pd.GetDistanceVec(n, nlist[m]), spC);

                    sum += Sphericals.LegendreP(p, Math.Cos(spC[1]));
                }

                //save data
                pd.SetParticleDescription(n, sum);
            } //n
        }

        /// <summary>
        /// Copies each particle's species into Description, so the colour palette separates
        /// species; excluded particles stay NaN.
        /// </summary>
        internal void processingStageSpecies()
        {
            for (int n = 0; n < pd.Count; n++)
            {
                Particle3D p = pd.GetParticle(n);

                //continue with next paerticle if this one is to be ignored
                if (double.IsNaN(p.Description)) continue;

                //set desc to 0 / 1
                pd.SetParticleDescription(n, p.Species);
            }
        }

        /// <summary>
        /// Stores one coordinate as Description, so colours follow position along that axis; any
        /// dir other than 0, 1 or 2 stores 0.
        /// </summary>
        internal void processingStageDir(int dir)
        {
            //dir = 0: X; dir = 1: Y; dir = 2: Z;

            for (int n = 0; n < pd.Count; n++)
            {
                Particle3D p = pd.GetParticle(n);

                //continue with next paerticle if this one is to be ignored
                if (double.IsNaN(p.Description)) continue;

                double val = 0;
                switch (dir)
                {
                    case 0:
                        val = p.X;
                        break;

                    case 1:
                        val = p.Y;
                        break;

                    case 2:
                        val = p.Z;
                        break;
                }

                pd.SetParticleDescription(n, val);
            }
        }

        /// <summary>
        /// Filters particles by "Description"
        /// </summary>
        internal void filterStage()
        {
            // Comparisons with NaN are false, so excluded particles pass unchanged; with FilterMin
            // 0 and FilterMax 1, a Description of 1.2 is marked NaN while 0 and 1 stay.
            if (AnalysisOptions.IsFiltering)
            {
                //filter
                for (int n = 0; n < pd.Count; n++)
                {
                    Particle3D p = pd.GetParticle(n);

                    if (p.Description < AnalysisOptions.FilterMin || p.Description > AnalysisOptions.FilterMax)
                        pd.SetParticleDescription(n, double.NaN);
                }
            }

        }

        /// <summary>
        /// Post processing (in this case: compute colors)
        /// </summary>
        /// <returns>Number of particles marked for Rendering</returns>
        internal int postProcessing()
        {

            int count = 0;
            // Starting from the opposite extremes lets the first remaining particle set both ends;
            // if none remains they stay at these extremes unless the filter or colour-range
            // options overwrite them below.
            AnalysisOptions.colorRangeMin = double.MaxValue;
            AnalysisOptions.colorRangeMax = double.MinValue;

            //COG computation
            double cogX = 0;
            double cogY = 0;
            double cogZ = 0;

            for (int n = 0; n < pd.Count; n++)
            {
                Particle3D p = pd.GetParticle(n);

                //continue with next paerticle if this one is to be ignored
                if (double.IsNaN(p.Description)) continue;

                if (AnalysisOptions.colorRangeMax < p.Description) AnalysisOptions.colorRangeMax = p.Description;
                if (AnalysisOptions.colorRangeMin > p.Description) AnalysisOptions.colorRangeMin = p.Description;

                count++;

                // Coordinates are summed only when centring on the centre of gravity, so the sums
                // stay zero otherwise.
                if (AnalysisOptions.IsCenterParticles)
                {
                    cogX += p.X;
                    cogY += p.Y;
                    cogZ += p.Z;
                }
            }

            //custom settings
            if (AnalysisOptions.IsFiltering)
            {
                // With filtering on, the colour scale spans the filter window instead of the
                // observed values; an explicit colour range, applied next, takes precedence over
                // both.
                AnalysisOptions.colorRangeMin = AnalysisOptions.FilterMin;
                AnalysisOptions.colorRangeMax = AnalysisOptions.FilterMax;
            }

            //custom settings
            if (AnalysisOptions.IsColorRange)
            {
                AnalysisOptions.colorRangeMin = AnalysisOptions.ColorRangeMin;
                AnalysisOptions.colorRangeMax = AnalysisOptions.ColorRangeMax;
            }

            // Centre-of-gravity centring wins over bounding-box centring. For X values 0, 2 and 4,
            // cogX is 6 and count is 3, so translateX is -2.
            if (count > 0 && AnalysisOptions.IsCenterParticles)
            {
                AnalysisOptions.translateX = -(cogX / count);
                AnalysisOptions.translateY = -(cogY / count);
                AnalysisOptions.translateZ = -(cogZ / count);
            }
            else if (count > 0 && AnalysisOptions.IsCenteringBoundingBox)
            {
                // Shifts by the negated box centre: a box from 0 to 10 in one dimension gives -5.
                // This uses the whole bounding box, not only the remaining particles.
                AnalysisOptions.translateX = -0.5 * (pd.BoundaryBox.GetMax(0) + pd.BoundaryBox.GetMin(0));
                AnalysisOptions.translateY = -0.5 * (pd.BoundaryBox.GetMax(1) + pd.BoundaryBox.GetMin(1));
                AnalysisOptions.translateZ = -0.5 * (pd.BoundaryBox.GetMax(2) + pd.BoundaryBox.GetMin(2));
            }
            else
            {
                // Without remaining particles or any centring option, coordinates are used as they
                // are.
                AnalysisOptions.translateX = 0;
                AnalysisOptions.translateY = 0;
                AnalysisOptions.translateZ = 0;
            }

            return count;
        }

        /// <summary>
        /// Rebuilds the scene from scratch: clears items and palette, creates the palette for the
        /// post-processing method, adds one item per particle whose Description is not NaN and
        /// finally pushes the camera. It is called on the UI thread by MainWindow_StagesFinished
        /// and by the command handlers.
        /// </summary>
        internal void updateScene()
        {
            if (scene == null) return;
            scene.Items.Clear();
            scene.Species.Clear();

            #region post processing

            // The palette size sets how many colour steps speciesByValue can pick from: 1 for ID
            // 0, 100 for IDs 1 and 4, 4 for ID 2 and 2 for ID 3.
            switch (AnalysisOptions.MethodPost.ID)
            {
                case 0: //grayscale
                    scene.Species.Add(new Species() { Color = new Color4(0f, 0f, 1f), Radius = 0.5f });
                    break;

                case 1: //hsl 
                    createHslSpecies(100);
                    break;

                case 2: //elbenor standard
                    createElbenorSpecies();
                    break;

                case 3: //binary
                    scene.Species.Add(new Species() { Color = new Color4(0f, 0f, 0f), Radius = 0.5f });
                    scene.Species.Add(new Species() { Color = new Color4(1f, 1f, 1f), Radius = 0.5f });
                    break;
                case 4:
                    createGrayscaleSpecies(100);
                    break;
            }

            #endregion

            // Scaling multiplies coordinates after translation; the palette is built even when pd
            // is null, leaving the item list empty.
            double scaling = AnalysisOptions.Scaling;

            if (pd == null) return;

            for (int n = 0; n < pd.Count; n++)
            {
                Particle3D p = pd.GetParticle(n);

                //continue with next paerticle if this one is to be ignored
                if (double.IsNaN(p.Description)) continue;

                // Data Y and Z are swapped here, so the data's Z axis becomes the scene's Y. With
                // translateX = -2 and scaling 2, a particle at X = 3 is placed at 2.
                scene.Items.Add(new SceneDataItem()
                            {
                                X = (float)((p.X + AnalysisOptions.translateX) * scaling),
                                Y = (float)((p.Z + AnalysisOptions.translateZ) * scaling),
                                Z = (float)((p.Y + AnalysisOptions.translateY) * scaling),
                                species = speciesByValue(p.Description, scene.Species.Count)
                            });
            }

            // Pushes the current camera into the rebuilt scene and requests a frame.
            refreshScene();
        }

        /// <summary>
        /// Maps a Description linearly onto palette index 0 to num - 1 across the current colour
        /// range, clamping values outside the range to the ends. With the range [0, 1] and 100
        /// species, 0.505 gives 0.505 · 100 = 50.5, truncated to 50; exactly 1 gives 100, pulled
        /// back to 99.
        /// </summary>
        public Byte speciesByValue(double val, int num)
        {
            //G_v(val) = \frac{val-val_0}{val_{end} - val_0} = \frac{val-val_0}{color_{range}} 

            if (val > AnalysisOptions.colorRangeMax)
                return (Byte)(num - 1);

            if (val < AnalysisOptions.colorRangeMin)
                return 0;

            double a = (val-AnalysisOptions.colorRangeMin) / (AnalysisOptions.colorRangeMax - AnalysisOptions.colorRangeMin);

            double r = a * (num);
            Byte ret = (Byte)(r);

            // Only a value at colorRangeMax reaches r = num, and this line pulls it back to the
            // last index.
            return (ret > num - 1) ? (Byte)(num - 1) : ret;
        }

        /// <summary>
        /// Four fixed colours in palette order 0 to 3: grey, blue, green and red.
        /// </summary>
        private void createElbenorSpecies()
        {
            scene.Species.Add(new Species() { Color = new Color4(0.3f, 0.3f, 0.3f), Radius = 0.5f });
            scene.Species.Add(new Species() { Color = new Color4(0f, 0f, 1f), Radius = 0.5f });
            scene.Species.Add(new Species() { Color = new Color4(0.1f, 0.8f, 0.1f), Radius = 0.5f });
            scene.Species.Add(new Species() { Color = new Color4(0.8f, 0.1f, 0.1f), Radius = 0.5f });
        }

        /// <summary>
        /// Species n receives 1 - n/numSpecies as the first FromHSL argument, so with 100 species
        /// index 0 gets 1 and index 99 gets 0.01; the other two arguments stay at 1.
        /// </summary>
        private void createHslSpecies(int numSpecies)
        {
            for (int n = 0; n < numSpecies; n++)
            {
                double hue = n * (1d / numSpecies);
                scene.Species.Add(new Species() { Color = colorHelper.FromHSL(1-hue, 1, 1), Radius = 0.5f });
            }
            
        }

        /// <summary>
        /// Same stepping as the HSL palette, but the steps go into the third FromHSL argument with
        /// the second at 0, so index 0 gets 1 and index 99 gets 0.01.
        /// </summary>
        private void createGrayscaleSpecies(int numSpecies)
        {
            for (int n = 0; n < numSpecies; n++)
            {
                double hue = n * (1d / numSpecies);
                scene.Species.Add(new Species() { Color = colorHelper.FromHSL(1, 0, 1-hue), Radius = 0.5f });
            }
        }
        #endregion


        #region View interactions

        /// <summary>
        /// Releases the image container before the scene it renders from; both fields are nulled so
        /// later handlers see them as gone.
        /// </summary>
        void MainWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (D3DImageContainer != null)
            {
                D3DImageContainer.Dispose();
                D3DImageContainer = null;
            }
            if (scene != null)
            {
                scene.Dispose();
                scene = null;
            }
        }
        /// <summary>
        /// Creates the image container and the scene, then connects them: owner window handle,
        /// render callback, the scene's device pointer and its pixel size. The first frame is
        /// requested only after all of these are set.
        /// </summary>
        private void MainWindow_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                D3DImageContainer = new DX11Image();
                imgCenter.Source = D3DImageContainer;
                scene = new Scene();
                scene.LoadScene();
                
                D3DImageContainer.HWNDOwner = new System.Windows.Interop.WindowInteropHelper(this).Handle;
                D3DImageContainer.OnRender = scene.RenderD3D;
                D3DImageContainer.DX11Device = scene.GetDevice11Ptr();
                D3DImageContainer.SetPixelSize((uint)scene.WindowWidth, (uint)scene.WindowHeight);
                D3DImageContainer.RequestRender();
            }
            catch (Exception ex)
            {

                // A failure here leaves no way to render, so an error dialog is shown and the
                // process ends through Environment.FailFast, which skips the normal closing path.
                IntPtr hMainWin = new System.Windows.Interop.WindowInteropHelper(Application.Current.MainWindow).Handle;
                new TaskDialog
                {
                    Icon = TaskDialogStandardIcon.Error,
                    HyperlinksEnabled = true,
                    Caption = "Initializing View 3D Structures failed",
                    InstructionText = "An error occured during the initialization. This is usually caused by " +
                             " missing libraries or outdated components.",
                    Text = "Further information: " +
                             ex.Message +
                             "\n\nThis application will be terminated.",
                    DetailsExpandedText = "This application requires DirectX 11 runtime and a graphics processing " +
                                            "unit with shader 4.0 (Feature Level DirectX 10) or any higher version." +
                                            "\n\n" +
                                            "See http://de.wikipedia.org/wiki/Shader for further information.",
                    DetailsExpanded = false,
                    StandardButtons = TaskDialogStandardButtons.Close,
                    OwnerWindowHandle = hMainWin,
                }.Show();
                Environment.FailFast("View 3D Structures failed during Init", ex);
            }

        }

        /// <summary>
        /// Keeps the arrow buttons on the canvas edges, each offset 50 pixels from the centre line,
        /// and stretches the image over the whole canvas.
        /// </summary>
        private void Canvas_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            Canvas.SetTop(buttonTop, 0);
            Canvas.SetLeft(buttonTop, canvasCenter.RenderSize.Width / 2 - 50);
            Canvas.SetTop(buttonDown, canvasCenter.RenderSize.Height - 50);
            Canvas.SetLeft(buttonDown, canvasCenter.RenderSize.Width / 2 - 50);
            Canvas.SetTop(buttonLeft, canvasCenter.RenderSize.Height / 2 - 50);
            Canvas.SetLeft(buttonLeft, 0);
            Canvas.SetTop(buttonRight, canvasCenter.RenderSize.Height / 2 - 50);
            Canvas.SetRight(buttonRight, 0);

            imgCenter.Width = canvasCenter.RenderSize.Width;
            imgCenter.Height = canvasCenter.RenderSize.Height;

            Canvas.SetTop(imgCenter, 0);
            Canvas.SetLeft(imgCenter, 0);
        }

        /// <summary>
        /// Keyboard view controls: A/D and W/S act like the arrow buttons, E moves the camera 5
        /// units closer and Q 5 further away, G toggles the arrow buttons, H sets Theta back to
        /// π/2, N the radius to 20 and Z Phi to π/2.
        /// </summary>
        protected override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);
            switch (e.Key)
            {
                #region Keyboard view
                case Key.A:
                    // A null event argument is passed because the click handlers do not read it.
                    buttonLeft_Click(this, null);
                    break;

                case Key.D:
                    buttonRight_Click(this, null);
                    break;

                case Key.E:
                    moveRadius(-5);
                    break;

                case Key.G:
                    toggleHelpButtons();
                    break;

                case Key.H:
                    viewData.Theta = Math.PI / 2;
                    angleMessage();
                    refreshScene();
                    break;

                case Key.N:
                    viewData.Radius = 20;
                    angleMessage();
                    refreshScene();
                    break;

                case Key.Q:
                    moveRadius(5);
                    break;

                case Key.S:
                    buttonDown_Click(this, null);
                    break;

                case Key.W:
                    buttonTop_Click(this, null);
                    break;

                case Key.Z:
                    viewData.Phi = Math.PI / 2;
                    angleMessage();
                    refreshScene();
                    break;
                #endregion
            }
        }

        private void toggleHelpButtons()
        {
            helpButtons = !helpButtons;

            // Collapsed rather than Hidden, so the hidden buttons take no layout space.
            Visibility v = helpButtons ? Visibility.Visible : Visibility.Collapsed;

            buttonDown.Visibility = v;
            buttonTop.Visibility = v;
            buttonLeft.Visibility = v;
            buttonRight.Visibility = v;
        }

        private void buttonInputHelp_Click(object sender, RoutedEventArgs e)
        {
            toggleHelpButtons();
        }

        /// <summary>
        /// Shows the arrow buttons for about a second after loading; System.Timers.Timer raises
        /// Elapsed on a thread-pool thread, hence the dispatcher call in the handler.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            timerLoading = new Timer();
            timerLoading.Interval = 1000;
            timerLoading.Elapsed += new ElapsedEventHandler(timerLoading_Elapsed);
            timerLoading.Start();
        }

        private void timerLoading_Elapsed(object sender, ElapsedEventArgs e)
        {
            // Stopping first makes the timer fire only once.
            timerLoading.Stop();
            this.Dispatcher.Invoke(new Action(() =>
            {
                toggleHelpButtons();
            }));
        }

        /// <summary>
        /// While the right button is held, rotates the camera by the offset from the press point,
        /// not from the last event, so every move event adds the whole offset: 800 pixels to the
        /// right subtracts 0.1 from Phi per event. The lock buttons can freeze either angle.
        /// </summary>
        private void canvasCenter_MouseMove(object sender, MouseEventArgs e)
        {
            if (handleMouseMove)
            {
                Point currentPos = e.GetPosition(canvasCenter);

                double xp = mousePosStart.X - currentPos.X;
                double yp = mousePosStart.Y - currentPos.Y;

                if (buttonXLock.IsChecked == false)
                viewData.Phi += xp / 8000.0;

                // Vertical motion turns Theta more slowly than horizontal motion turns Phi: 10000
                // against 8000 pixels per radian.
                if (buttonYLock.IsChecked == false)
                viewData.Theta += yp / 10000.0;

                refreshScene();
                angleMessage();
            }
        }

        /// <summary>
        /// Shows the view in degrees with one decimal, e.g. Φ=90.0°, Θ=90.0°, r=20.0 for the
        /// default view.
        /// </summary>
        private void angleMessage()
        {
            sbHuge.Content = string.Format(" Position: Φ={0:f1}°, Θ={1:f1}°, r={2:f1}",
                                            viewData.Phi * degByRad,
                                            viewData.Theta * degByRad,
                                            viewData.Radius);
        }

        /// <summary>
        /// Starts a drag: the press point becomes the fixed reference for later moves.
        /// </summary>
        private void canvasCenter_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            mousePosStart =
                    e.GetPosition(canvasCenter);

            handleMouseMove = true;
        }

        private void canvasCenter_MouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
            handleMouseMove = false;
        }

        /// <summary>
        /// A wheel delta of 240 changes the radius by one unit; positive deltas move the camera
        /// away and negative ones closer, with refreshScene keeping it at least 2 from the origin.
        /// </summary>
        private void canvasCenter_MouseWheel(object sender, MouseWheelEventArgs e)
        {
            int delta = e.Delta;

            zp += delta;

            //delta = 240 
            viewData.Radius += delta / 240.0;

            refreshScene();
            angleMessage();
        }

        /// <summary>
        /// Shifts the radius and rounds it down to one decimal: 20.37 plus 5 becomes 25.3. The
        /// floor of 1 here is lifted to 2 by refreshScene.
        /// </summary>
        private void moveRadius(double delta)
        {
            viewData.Radius += delta;
            double r = Math.Floor(viewData.Radius * 10) / 10;
            if (r < 1) r = 1;
            viewData.Radius = r;
            refreshScene();
            angleMessage();
        }

        /// <summary>
        /// Leaving the canvas ends any drag, so a button released outside the canvas does not leave
        /// rotation active.
        /// </summary>
        private void canvasCenter_MouseLeave(object sender, MouseEventArgs e)
        {
            canvasCenter_MouseRightButtonUp(null, null);
        }

        /// <summary>
        /// Turns Phi by π/8 and then rounds it down to a multiple of π/9 (20°). From π/2: 90° +
        /// 22.5° = 112.5°, rounded down to 100°.
        /// </summary>
        private void buttonLeft_Click(object sender, RoutedEventArgs e)
        {
            // Phi -> multiples of pi / 9

            viewData.Phi += 2*Math.PI / 16;
            viewData.Phi = Math.Floor(viewData.Phi / Math.PI * 9) / 9 * Math.PI;
            refreshScene();
            angleMessage();
        }

        /// <summary>
        /// The same in the other direction: from 90°, 90° - 22.5° = 67.5° rounds down to 60°, so
        /// the step sizes differ by direction.
        /// </summary>
        private void buttonRight_Click(object sender, RoutedEventArgs e)
        {
            viewData.Phi -= 2*Math.PI / 16;
            viewData.Phi = Math.Floor(viewData.Phi / Math.PI * 9) / 9 * Math.PI;
            refreshScene();
            angleMessage();
        }

        /// <summary>
        /// Tilts Theta by π/4 toward Theta 0 and rounds Phi down to a multiple of π/5 (36°);
        /// refreshScene clamps Theta if the step overshoots.
        /// </summary>
        private void buttonTop_Click(object sender, RoutedEventArgs e)
        {
            viewData.Theta -= 2*Math.PI/8;
            viewData.Phi = Math.Floor(viewData.Phi / Math.PI * 5) / 5 * Math.PI;
            refreshScene();
            angleMessage();
        }

        /// <summary>
        /// Tilts Theta by π/4 the other way, with the same Phi rounding.
        /// </summary>
        private void buttonDown_Click(object sender, RoutedEventArgs e)
        {
            viewData.Theta += 2*Math.PI/8;
            viewData.Phi = Math.Floor(viewData.Phi / Math.PI * 5) / 5 * Math.PI;
            refreshScene();
            angleMessage();
        }
        /// <summary>
        /// Shows counts, bounding box and internal settings of the particle set; any exception
        /// while building or showing the dialog is ignored.
        /// </summary>
        private void cm_particleData_Click(object sender, RoutedEventArgs e)
        {
            try
            {

                IntPtr hMainWin = new System.Windows.Interop.WindowInteropHelper(Application.Current.MainWindow).Handle;

                if (pd == null)
                {
                    new TaskDialog
                    {
                        Text = "No particle data for visualization found. Load a data file or import 3d data.",
                        InstructionText = "This data structure is empty ...",
                        Caption = "Particle Data",
                        Icon = TaskDialogStandardIcon.Information,
                        OwnerWindowHandle = hMainWin,
                    }.Show();
                    return;
                }
                String body = String.Format("This dataset contains {0} particles\nin {1} dimensions and {2} cells.",
                                        pd.Count, pd.Dimension, pd.ParticleCells.Length);
                String detail = "Bounding Box:\n";

                for (int n = 0; n < pd.Dimension; n++)
                {
                    detail += string.Format("\nDimension {0} \t " +
                                            "\t {1} -> \t [{2:g4}, {3:g4}]",
                                            n,
                                            (n <= 3) ? ("\"" + ((char)(120 + n)).ToString() + "\"") : "",
                                            pd.BoundaryBox.Min[n],
                                            pd.BoundaryBox.Max[n]);
                }

                // Internal settings of the particle set and the process bitness; the feature-level
                // query has its own try so that a failure there still shows the dialog.
                detail += "\n\nInternal Structure:\n\nCells / Dim: " + pd.BoundaryBox.CellsPerDimension
                    + "\nNextNeighbors: " + pd.NextNeighbors + " (IsNeighborListEnabled = " + pd.IsNeighborListEnabled + ")"
                    + "\nBlocksize: " + pd.BlockSize
                    + "\n\nExecution Mode:\n64 bit Process: " + Environment.Is64BitProcess + "  --  64 bit OS: " + Environment.Is64BitOperatingSystem;
                try
                {
                    detail += "\nDirectX: " + Device.GetSupportedFeatureLevel();
                }
                catch (Exception)
                {
                    detail += "\nDirectX: unknown feature level.";
                }
                TaskDialog dialog = new TaskDialog
                {
                    Caption = "Particle Data",
                    Icon = TaskDialogStandardIcon.Information,
                    InstructionText = "Information about this particle set:",
                    Text = body,
                    DetailsExpandedText = detail,
                    DetailsExpanded = false,
                    DetailsExpandedLabel = "Details ...",
                    OwnerWindowHandle = hMainWin,

                };

                dialog.Show();
            }
            catch (Exception)
            {

            }

        }

        /// <summary>
        /// Prints the canvas as a visual after the user confirms the print dialog.
        /// </summary>
        private void CommandBinding_Print(object sender, ExecutedRoutedEventArgs e)
        {
            PrintDialog printDialog =
                    new PrintDialog();

            bool? showPrintDialog = printDialog.ShowDialog();

            if (showPrintDialog == true)
            {
                printDialog.PrintVisual(canvasCenter, "View 3D Structures");
            }
        }

        /// <summary>
        /// Pre-fills the view options dialog from the running scene, or 1024 × 768 when there is
        /// none, then on OK disposes the scene and image container and builds both anew with the
        /// chosen settings and the current camera.
        /// </summary>
        private void CommanBinding_ConfigureScene_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            ViewOptions vo = new ViewOptions()
                 {
                    RenderWidth = 1024,
                    RenderHeight = 768,
                 };
            if (scene != null)
                if (scene.Options != null)
                {
                    vo.IsAA = scene.Options.RenderQualityLevel > 0;
                    vo.LevelOfDetail = scene.Options.LevelOfDetail;
                    vo.RenderHeight = scene.WindowHeight;
                    vo.RenderWidth = scene.WindowWidth;
                    vo.OrthogonalProjection = scene.Options.IsOrthogonalProjection;
                    vo.ShowCoordinateSystem = scene.Options.ShowCoordinates;
                    vo.ShadingQuality = scene.Options.ShaderQualityLevel;
                    vo.IsStretch = imgCenter.Stretch == Stretch.Uniform;
                    // Background is encoded as 0 for an all-zero colour, 1 for any colour with no
                    // blue and 2 otherwise, matching the colours built from BackgroundID below.
                    if (scene.Options.Background == default(Color4))
                        vo.BackgroundID = 0;
                    else if (scene.Options.Background.Blue == 0)
                        vo.BackgroundID = 1;
                    else
                        vo.BackgroundID = 2;
                }

            vo.Update();
            bool? d = vo.ShowDialog();

            if (d == true)
            {
                IntPtr hMainWin = new System.Windows.Interop.WindowInteropHelper(Application.Current.MainWindow).Handle;

                try
                {

                    // Uniform stretch scales the rendered image to the canvas; None shows it at
                    // the scene's pixel size.
                    imgCenter.Stretch = vo.IsStretch ? Stretch.Uniform : Stretch.None; 

                    // The old image container and scene are released before new ones are created.
                    if (D3DImageContainer != null)
                    {
                        D3DImageContainer.Dispose();
                        D3DImageContainer = null;
                    };
                    if (scene != null)
                    {
                        scene.Dispose();
                        scene = null;
                    }



                    // BackgroundID 0 keeps all four components at zero, 1 gives a colour with blue
                    // 0 and 2 one with all components 1.
                    Color4 bg = new Color4(0f, 0f, 0f, 0f);

                    if (vo.BackgroundID == 1)
                        bg = new Color4(1f, 0f, 0f, 0f);
                    else if (vo.BackgroundID == 2)
                        bg = new Color4(1f, 1f, 1f, 1f);


                    D3DImageContainer = new DX11Image();
                    imgCenter.Source = D3DImageContainer;

                    SceneOptions da = new SceneOptions()
                    {
                        Background = bg,
                        CamPos = camPoint,
                        FarClipping = 250,
                        LookVec = lookDirection,
                        LevelOfDetail = vo.LevelOfDetail,
                        ShaderQualityLevel = vo.ShadingQuality,
                        RenderQualityLevel = vo.IsAA ? 1 : 0, 
                        IsOrthogonalProjection = vo.OrthogonalProjection,
                        ShowCoordinates = vo.ShowCoordinateSystem,
                    };

                    // The render size comes from the dialog; the current camera arrays are passed
                    // in through the options.
                    scene = new Scene(vo.RenderWidth, vo.RenderHeight, da);

                    scene.LoadScene();

                    // The same wiring as on load: device, owner handle, render callback and size
                    // are set before the first frame is requested.
                    D3DImageContainer.DX11Device = scene.GetDevice11Ptr();

                    D3DImageContainer.HWNDOwner = new System.Windows.Interop.WindowInteropHelper(this).Handle;
                    D3DImageContainer.OnRender = scene.RenderD3D;
                    D3DImageContainer.SetPixelSize((uint)scene.WindowWidth, (uint)scene.WindowHeight);
                    D3DImageContainer.RequestRender();

                    // Refills the new scene with the particles and palette from the last analysis.
                    updateScene();

                }
                catch (Exception ex)
                {
                    // The error dialog uses the window handle taken before the old scene was
                    // disposed.
                    new TaskDialog
                    {
                        Caption = "Change rendering mode ...",
                        InstructionText = "This mode failed during initializing",
                        OwnerWindowHandle = hMainWin,
                        StandardButtons = TaskDialogStandardButtons.Close,
                        Text = "Likely your graphics processing unit does not support your settings." +
                            "\n\n" +
                            "Description:" +
                            "\n\n" +
                            ex.Message,
                        DetailsExpandedText = ex.InnerException != null ? ex.InnerException.Message : string.Empty,
                        DetailsExpanded = false,
                        Icon = TaskDialogStandardIcon.Error,
                    }.Show();

                }

            }
        }

        /// <summary>
        /// Saves the canvas as currently shown and at its current size; errors appear in a message
        /// box.
        /// </summary>
        private void CommandBinding_SavePNG(object sender, ExecutedRoutedEventArgs e)
        {
            try
            {
                SavePng(canvasCenter);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Error saving graphics", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Enlarges the image to the scene's pixel size, saves it as PNG, then restores the
        /// canvas-fitting size and position; UpdateLayout makes each new size take effect before
        /// rendering or returning.
        /// </summary>
        private void CommandBinding_SavePNGHQ(object sender, ExecutedRoutedEventArgs e)
        {
            try
            {
                imgCenter.Width = scene.WindowWidth;
                imgCenter.Height = scene.WindowHeight;

                imgCenter.UpdateLayout();

                SavePng(imgCenter);

                imgCenter.Width = canvasCenter.RenderSize.Width;
                imgCenter.Height = canvasCenter.RenderSize.Height;
                Canvas.SetTop(imgCenter, 0);
                Canvas.SetLeft(imgCenter, 0);
                imgCenter.UpdateLayout();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Error saving graphics", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Errors from the dialog or from starting the task are shown here; the stages themselves
        /// run on the worker task.
        /// </summary>
        private void CommandBinding_DataAnalyse(object sender, ExecutedRoutedEventArgs e)
        {
            try
            {
                DataAnalysis();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Error during data analysis", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Analysis is offered only when particles exist.
        /// </summary>
        private void CommandBinding_DataAnalyse_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            if (pd == null)
            {
                e.CanExecute = false;
                return;
            }

            if (pd.Count == 0)
            {
                e.CanExecute = false;
                return;
            }

            e.CanExecute = true;
        }

        /// <summary>
        /// Opens the manual next to the executable with the system's default handler; failures are
        /// ignored.
        /// </summary>
        private void CommandBinding_Help(object sender, ExecutedRoutedEventArgs e)
        {
            try
            {
                System.Diagnostics.Process.Start(AppDomain.CurrentDomain.BaseDirectory + "docs\\manual.html");
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Reads the angles in degrees; text that does not parse counts as 0. Entering 90 and 90
        /// returns the view to Phi = Theta = π/2.
        /// </summary>
        private void buttonView_Click(object sender, RoutedEventArgs e)
        {
            double angleP = 0, angleT = 0;

            double.TryParse(tbAnglePhi.Text, out angleP);
            double.TryParse(tbAngleTheta.Text, out angleT);

            viewData.Phi = angleP / degByRad;
            viewData.Theta = angleT / degByRad;

            refreshScene();
            angleMessage();
        }

        /// <summary>
        /// Quick analysis from the highlight combo box: the item's Tag is the processing method
        /// index, and the options are reset to that method's default parameter, bounding-box
        /// centring, no filter, no selection, scaling 1 and post-processing method 1 before the
        /// stages run without the dialog.
        /// </summary>
        private void ComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            int tag = -1;
            // int.TryParse writes 0 on failure, so only a Tag that parses to a negative number
            // stops here.
            int.TryParse((cbHighlight.SelectedItem as ComboBoxItem).Tag.ToString(), out tag);

            //not available, or no particle data yet
            if (tag < 0 || pd == null || pd.Count == 0) return;

            ProcessingMethod[] pm = ProcessingMethod.GetAllMethods();
            AnalysisOptions.Method = pm[tag];
            AnalysisOptions.ProcessingParameters = pm[tag].ParameterDefault;
            AnalysisOptions.IsCenteringBoundingBox = true;
            AnalysisOptions.IsCenterParticles = false;
            AnalysisOptions.IsFiltering = false;

            for (int n = 0; n < 3; n++)
                AnalysisOptions.IsCondition.SetValue(false, n);

            AnalysisOptions.Scaling = 1;
            AnalysisOptions.MethodPost = PostprocessingMethod.GetAllMethods()[1];

            // Started the same way as from the analysis dialog.
            this.stagesFinished += MainWindow_StagesFinished;
            stagesCancellationToken = new System.Threading.CancellationToken();
            var runStagesTask =
                    new System.Threading.Tasks.Task(
                    new Action(() => runStages()),
                    stagesCancellationToken
                    );

            runStagesTask.Start();

            pgStatus.Value = 0;
            showDataInfo("Analysing particle data ...");
        }


        #endregion

        #region FHS

        /// <summary>
        /// Saves to the current file, or asks for a name when there is none.
        /// </summary>
        private void CommandBinding_Save_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            if (currentFileName == null || currentFileName.Length == 0)
            {
                CommandBinding_SaveAs_Executed(sender, e);
            }
            else
            {
                try
                {
                    pd.Save(currentFileName);
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message, "Error saving data", MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
        }

        /// <summary>
        /// Saving needs a non-empty particle set.
        /// </summary>
        private void CommandBinding_Save_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            bool v = (pd != null) ? (pd.Count > 0) : false;
            e.CanExecute = v;
        }

        /// <summary>
        /// Opens a data file into a fresh particle set and shows it at once with the analysis
        /// options already in place; errors are reported in a dialog.
        /// </summary>
        private void CommandBinding_Open_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            CommonOpenFileDialog o = new CommonOpenFileDialog
            {
                Title = "Open File ...",
                EnsureFileExists = true,
            };
                   
            o.Filters.Add(new CommonFileDialogFilter("View 3D Structures (Data file)",
                                                     "*.view3dd"));
            o.Filters.Add(new CommonFileDialogFilter("All Files",
                                                     "*.*"));

            if (o.ShowDialog() == CommonFileDialogResult.Ok)
            {
                try
                {
                    // This uses 3 dimensions and 8 cells per dimension. Open then fills it. pd is
                    // replaced only after Open succeeds, so a failed open keeps the previous data
                    // with its file name.
                    ParticleData opened = new ParticleData(3, 8);
                    
                    opened.Open(o.FileName);
                    pd = opened;
                    currentFileName = o.FileName;
                    updateScene();
                    showDataInfo("Success on " + currentFileName);
                }
                catch (Exception ex)
                {
                    IntPtr hMainWin = new System.Windows.Interop.WindowInteropHelper(Application.Current.MainWindow).Handle;
                    new TaskDialog
                    {
                        Text = "File operation failed:\n\n" + ex.Message,
                        Caption = "Error:",
                        Icon = TaskDialogStandardIcon.Error,
                        StandardButtons = TaskDialogStandardButtons.Close,
                        OwnerWindowHandle = hMainWin
                    }.Show();
                }
            }

        }

        /// <summary>
        /// Asks for a file name, renders the control into a bitmap, redraws that bitmap through an
        /// Image arranged at the origin into a second bitmap of the same size and writes it as PNG.
        /// The second pass puts the picture at the bitmap's top-left corner even when the control
        /// sits at an offset in its parent.
        /// </summary>
        public void SavePng(FrameworkElement controlToRender)
        {
            CommonSaveFileDialog o = new CommonSaveFileDialog
            {
                Title = "Save Graphics (PNG) ...",
            };

            o.Filters.Add(new CommonFileDialogFilter("PNG Bitmap",
                                             "*.png"));

            if (o.ShowDialog() == CommonFileDialogResult.Ok)
            {
                // At 96 dpi one pixel equals one device-independent unit, so the bitmap matches
                // ActualWidth × ActualHeight, truncated to whole pixels.
                RenderTargetBitmap rtb = new RenderTargetBitmap(
                    (int)(controlToRender.ActualWidth),
                    (int)(controlToRender.ActualHeight), 96d, 96d,
                    PixelFormats.Default);

                Visual controlVisual = controlToRender;
                rtb.Render(controlVisual);


                Image image = new Image();
                image.Source = rtb;
                image.Stretch = Stretch.None;
                image.Measure(new Size((int)controlToRender.ActualWidth, (int)controlToRender.ActualHeight));

                Size size = image.DesiredSize;
                image.Arrange(
                        new Rect(new Point(0, 0), size));

                RenderTargetBitmap rtb2 = new RenderTargetBitmap(
                    (int)(rtb.Width),
                    (int)(rtb.Height), 96d, 96d,
                    PixelFormats.Default);
                rtb2.Render(image);


                PngBitmapEncoder pngImage = new PngBitmapEncoder();
                pngImage.Frames.Add(BitmapFrame.Create(rtb2));
                // File.Create overwrites an existing file; the using block closes it after the
                // encoder has written.
                using (Stream fileStream = File.Create(o.FileName))
                {
                    pngImage.Save(fileStream);
                }
            }
        }

        /// <summary>
        /// Asks for a name, makes it the current file and saves; the name stays current even when
        /// saving fails.
        /// </summary>
        private void CommandBinding_SaveAs_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            CommonSaveFileDialog o = new CommonSaveFileDialog
            {
                Title = "Save As ...",
            };
            o.Filters.Add(new CommonFileDialogFilter("View 3D Structures (Data file)",
                                                     "*.view3dd"));

            if (o.ShowDialog() == CommonFileDialogResult.Ok)
            {
                currentFileName = o.FileName;
                try
                {
                    pd.Save(currentFileName);
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message, "Error saving data", MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
        }

        private void CommandBinding_SaveAs_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            bool v = (pd != null) ? (pd.Count > 0) : false;
            e.CanExecute = v;
        }

        private void CommandBinding_Close_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Picks a file, then an import format, creates the matching importer, loads the data and
        /// opens the analysis dialog so the new data gets a visualization.
        /// </summary>
        private void CommandBinding_ImportData_Executed(object sender, ExecutedRoutedEventArgs e)
        {

            CommonOpenFileDialog o = new CommonOpenFileDialog();

            if (o.ShowDialog() == CommonFileDialogResult.Ok)
            {
                // The four entries only describe the formats; the ID of the chosen one selects the
                // importer below.
                FileImportDialog fid = new FileImportDialog();
                fid.ImportFilters.Add(new ImportFilterDescription()
                                                {ID = 0,
                                                 Name = "Northwind F-Praktikum",
                                                 Description = "File containing 3D data as created during practical / Northwind lab courses." +
                                                               " All data is stored in a CSV textfile without explicit information on particle species."
                                                });
                fid.ImportFilters.Add(new ImportFilterDescription()
                                                {ID = 1,
                                                 Name = "MC Simulation",
                                                 Description = "Monte Carlo Simulation 3D data (binary data file). Only one species" +
                                                               " of particles is allowed."
                                                });
                fid.ImportFilters.Add(new ImportFilterDescription()
                                                {ID = 2,
                                                 Name = "SimER/MR",
                                                 Description = "Multispecies Simulation using NVT or NPT-Ensembles (PBC or fixed boundary, support for multiple species and particle description)"
                                                });
                fid.ImportFilters.Add(new ImportFilterDescription()
                                                {ID = 3,
                                                 Name = "Demo Data",
                                                 Description = "Create a uniform block of 64000 particles (for testing and debug)"
                                                });


                bool? r = fid.ShowDialog();

                if (r == true)
                {
                    try
                    {
                        IStructureDataImport importer = null;
                        // The selected format's ID chooses the importer class.
                        switch (fid.Selected.ID)
                        {
                            case 0:
                                importer = new ImportLabcourse();
                                break;
                            case 2:
                                importer = new ImportSimErmr();
                                break;
                            case 3:
                                importer = new DemoImport();
                                break;
                        }
                        // An exception while reading the file ends the command with an error
                        // dialog before any analysis runs.
                        importData(importer, o.FileName);
                    }
                catch (Exception ex)
                {
                    IntPtr hMainWin = new System.Windows.Interop.WindowInteropHelper(Application.Current.MainWindow).Handle;
                    new TaskDialog
                    {
                        Text = "Data import failed:\n\n" + ex.Message,
                        Caption = "Import Data",
                        Icon = TaskDialogStandardIcon.Error,
                        StandardButtons = TaskDialogStandardButtons.Close,
                        OwnerWindowHandle = hMainWin,
                    }.Show();
                    return;
                }

                // data imported, now we need analysis for a nice visualization.
                DataAnalysis();

                }
                return;
            }
        }

        /// <summary>
        /// Reads the file, sizes a new particle set for the data's density and bounding box, then
        /// lets the importer fill it. For 64000 particles in a 10 × 10 × 10 box, vol is 1000 and
        /// the density passed on is 64.
        /// </summary>
        private void importData(IStructureDataImport import, string filename)
        {
            int numParticles = import.ReadFile(filename);
            Box bb = import.GetStructureBoundingBox();
            
            // The dimension is taken from the length of the box's Max array.
            int dimension = bb.Max.Length;
            double vol = 1;

            for (int n = 0; n < dimension; n++)
            {
                vol *= (bb.Max[n] - bb.Min[n]);
            }
            
            // The helper gets density, volume, dimension and 12; its result is truncated to a
            // whole cell count.
            int optCellsPerDimension = 
                (int)ParticleDataUtilities.GetOptimalCellsPerDimension(
                numParticles / vol, vol, dimension, 12);

            pd = new ParticleData(dimension, optCellsPerDimension);
            // The imported data belongs to no saved file, so Save asks for a name.
            currentFileName = null;

            // The bounding box is set before the importer fills the set.
            for (int n = 0; n < dimension; n++)
            {
                pd.BoundaryBox.SetMinMax(n, bb.Min[n], bb.Max[n]);
            }

            import.UpdateParticleData(pd);

            showDataInfo("Data import completed");
        }

        /// <summary>
        /// The large status label shows the message; the small one shows particle counts, adding
        /// the number drawn when a scene exists.
        /// </summary>
        private void showDataInfo(string Message)
        {
            sbHuge.Content = Message;
            
            if (pd != null)
            {
                if (scene != null)
                {
                    if (scene.Items != null)
                        sbSmall.Content =
                            string.Format("{0} particles, {1} visualized", pd.Count, scene.Items.Count);
                }
                else
                    sbSmall.Content =
                        string.Format("{0} particles", pd.Count);

            }
            else
                sbSmall.Content = "--";
        }
        #endregion

        #region Steinhardt analysis

        /// <summary>
        /// Computes a Steinhardt-style q_l for neighborlist[0] from its neighbours: for each m from
        /// -l to l, Qlm sums the SphericalHarmonics value of each neighbour direction, the squared
        /// magnitudes are added up, and the total is scaled by 4π / (N² (2l + 1)) before the square
        /// root. N excludes the centre particle, so 13 entries give N = 12.
        /// </summary>
        private double calculateSteinhardtQl(int l, int[] neighborlist)
        {
            int numNeighbors = neighborlist.Length - 1;
            int n0 = neighborlist[0];
            double[] tmp = new double[3];
            double result = 0;

            for (int m = -l; m <= l; m++)
            {
                System.Numerics.Complex Qlm = 0;
                for (int n = 1; n < neighborlist.Length; n++)
                {
                    //get delta_r^[i,j] (#neighbors = numNeighbors)
                    Sphericals.getSphericalCoordinates(pd.GetDistanceVec(n0, neighborlist[n]), tmp);
                    // No division by N here; the N² in the final factor normalises the summed Qlm.
                    Qlm = (Qlm + Sphericals.SphericalHarmonics(l, m, tmp[1], tmp[2]));
                }
                // Multiplying by the conjugate gives |Qlm|², real and non-negative, which
                // Magnitude returns.
                System.Numerics.Complex dest = new System.Numerics.Complex(Qlm.Real, -Qlm.Imaginary);
                result += (Qlm * dest).Magnitude;
            }
            // numNeighbors² (2l + 1) is integer arithmetic before the division; for N = 12 and l =
            // 6 the factor is 4π / 1872.
            return Math.Sqrt((4 * Math.PI) / (numNeighbors * numNeighbors * (2 * l + 1)) * result);

        }

        /// <summary>
        /// Third-order value for order l: the first part sums, over m and n with p = -(m + n)
        /// inside [-l, l], the Wigner3JSymbol weight times three SphericalHarmonics values of each
        /// neighbour direction; the second sums |Y_lm|² over m and neighbours, and the result is
        /// the first divided by the second times N³.
        /// </summary>
        private System.Numerics.Complex calculateSteinhardtWl(int l, int[] neighborlist)
        {
            System.Numerics.Complex result = 0;
            double[] tmp1 = new double[3];
            double[] tmp2 = new double[3];

            int numNeighbors = neighborlist.Length - 1;
            int n0 = neighborlist[0];

                for (int m = -l; m <= l; m++)
                {
                    for (int n = -l; n <= l; n++)
                    {
                        int p = -(m + n);

                        // Terms with p outside [-l, l] have no harmonic of that order and are
                        // skipped; m = l with n = 1 gives p = -(l + 1).
                        if (p < -l || p > l) continue;

                        for (int k = 1; k < neighborlist.Length; k++)
                        {
                                //get delta_r^[i,j] (#neighbors = numNeighbors)
                                pd.getDistanceVec(n0, neighborlist[k], tmp1);
                                Sphericals.getSphericalCoordinates(tmp1, tmp2);
                                System.Numerics.Complex e1 = Sphericals.SphericalHarmonics(l, m, tmp2[1], tmp2[2]);
                                System.Numerics.Complex e2 = Sphericals.SphericalHarmonics(l, n, tmp2[1], tmp2[2]);
                                System.Numerics.Complex e3 = Sphericals.SphericalHarmonics(l, p, tmp2[1], tmp2[2]);

                                result = result + Sphericals.Wigner3JSymbol(l, l, l, m, n, p) * e1 * e2 * e3;
                        }
                    }
                }
            double result2 = 0;
            for (int m = -l; m <= l; m++)
            {
                for (int k = 1; k < neighborlist.Length; k++)
                {
                    //get delta_r^[i,j] (#neighbors = numNeighbors)
                    pd.getDistanceVec(n0,neighborlist[k], tmp1);
                    Sphericals.getSphericalCoordinates(tmp1, tmp2);
                    System.Numerics.Complex e1 = Sphericals.SphericalHarmonics(l, m, tmp2[1], tmp2[2]);
                    System.Numerics.Complex dest = new System.Numerics.Complex(e1.Real, -e1.Imaginary);
                    result2 += (e1 * dest).Magnitude;
                }
            }

            return result / (result2 * Math.Pow(numNeighbors, 3));
        }

        /// <summary>
        /// Steinhardt analysis (Spherical Harmomics of order l)
        /// </summary>
        internal void processingStageLocalSteinhardt(int order)
        {

            int nNeighbor = 12; //next neighbor

            // A parameter that does not parse becomes 0 and is refused by the check below.
            int.TryParse(AnalysisOptions.ProcessingParameters, out nNeighbor);
            // This is one more than the neighbour count because GetNextNeighbors returns the
            // particle itself as the first entry. calculateSteinhardtQl relies on that.
            pd.NextNeighbors = nNeighbor + 1;

            // The checks run on the worker thread, so warnings go through warningErrorThreadSafe
            // and Description stays as it was.
            if (pd.NextNeighbors > pd.Count)
            {
                warningErrorThreadSafe("Not enough particles for data analysis nNeighbor=" + nNeighbor, "Steinhardt analysis failure");
                return;
            }

            if (nNeighbor <= 1)
            {
                warningErrorThreadSafe("Parameter not accepted nNeighbor=" + AnalysisOptions.ProcessingParameters, "Steinhardt analysis failure");
                return;
            }

            // Each remaining particle gets q of the requested order for its own neighbourhood,
            // e.g. q6 for method ID 8; NaN particles are skipped.
            for (int n = 0; n < pd.Count; n++)
            {
                //continue with next paerticle if this one is to be ignored
                if (double.IsNaN(pd.GetParticle(n).Description)) continue;

                //get next neihbors list for current particle
                int[] nlist = pd.GetNextNeighbors(n);

                double result = calculateSteinhardtQl(order, nlist);
                //save data
                pd.SetParticleDescription(n, result);
            } //n
        }

        /// <summary>
        /// Classifies each remaining particle by comparing (q4, q6), plus w4 when simplify is
        /// false, with three reference points and stores 2, 3, 1 or 0 in Description. The neighbour
        /// count is fixed at 12 and does not read ProcessingParameters.
        /// </summary>
        private void processingIdentifyParticles(bool simplify = true)
        {
            int nNeighbor = 12; //next neighbor

            pd.NextNeighbors = nNeighbor + 1;

            if (pd.NextNeighbors > pd.Count)
            {
                warningErrorThreadSafe("Not enough particles for data analysis nNeighbor=" + nNeighbor, "Elbenor particle identification failure");
                return;
            }

            // Reference values in the order q4, q6, w4; delta gives the tolerated distance per
            // parameter.
            double[] fccParams = {0.10792,0.44538,0.13409};
            double[] hcpParams = { 0.17088, 0.50729, -0.15932 };
            double[] stacking = { 0.10905, 0.36012, 0};
            double[] delta = { 0.1, 0.1, 0.14 };
            
            double[] orderParams;
            // The array length decides how many parameters isAlmost compares, so the simplified
            // case ignores the w4 entries of the reference points.
            if (!simplify)
                orderParams = new double[3];
            else
                orderParams = new double[2];

            for (int n = 0; n < pd.Count; n++)
            {
                Particle3D p = pd.GetParticle(n);
                //continue with next paerticle if this one is to be ignored
                if (double.IsNaN(p.Description)) continue;

                //get next neihbors list for current particle
                int[] nlist = pd.GetNextNeighbors(n);
                double q4 = calculateSteinhardtQl(4, nlist);
                double q6 = calculateSteinhardtQl(6, nlist);
                double w4 = 0;
                // Only the real part of the w4 result is used.
                if (!simplify) w4 = calculateSteinhardtWl(4, nlist).Real;

                orderParams[0] = q4;
                orderParams[1] = q6;
                if (!simplify) orderParams[2] = w4;

                // The references are tried in a fixed order, so a point within tolerance of
                // several of them gets the first match.
                double structure = 0;
                //FCC
                if (isAlmost(orderParams, fccParams, delta))
                    structure = 2;//(123)
                else if (isAlmost(orderParams, hcpParams, delta))
                    structure = 3;//(1213)
                else if (isAlmost(orderParams, stacking, delta))
                    structure = 1;//(122+1212)
                else
                    structure = 0;
                //save data
                pd.SetParticleDescription(n, structure);
            }
        }
        /// <summary>
        /// Tests whether a lies inside the axis-aligned ellipsoid around b with half-axes delta:
        /// the sum of squared scaled differences must not exceed 1. For a = (0.15, 0.40) against b
        /// = (0.10792, 0.44538) with delta 0.1, the sum is 0.177 + 0.206 = 0.383, so it matches. b
        /// and delta need at least a.Length entries.
        /// </summary>
        public bool isAlmost(double[] a, double[] b, double[] delta)
        {
            double dist = 0;
            for (int i = 0; i < a.Length; i++)
            {
                double tmp = a[i] - b[i];
                dist += tmp * tmp / (delta[i] * delta[i]);
            }
            return dist <= 1;
        }
        #endregion

    }
}
