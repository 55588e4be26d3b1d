using System.Linq;

namespace View3DStructures
{
    /// <summary>
    /// Stores Options for the Data Analysis scripts
    /// </summary>
    public class DataAnalysisOptions
    {
        /// <summary>
        /// Simple Contructor
        /// </summary>
        public DataAnalysisOptions()
        {
            // One entry each for X, Y and Z, matching indices 0 to 2 in the dialog. The bounds
            // start as NaN, and no axis selection is enabled.
            Min = new double[] { double.NaN, double.NaN, double.NaN };
            Max = new double[] { double.NaN, double.NaN, double.NaN };
            IsCondition = new bool[3];

            // Of the two centering flags only this one starts true. The dialog keeps them
            // exclusive.
            IsCenterParticles = true;

            // First throws if GetAllMethods returns no methods. MethodPost is left null, and the
            // dialog shows null as its first entry.
            Method = ProcessingMethod.GetAllMethods().First(); //Defaults

            IsFiltering = false;

            // Filter and colour ranges both default to 0 to 1.
            FilterMax = 1;
            FilterMin = 0;

            Scaling = 1;

            colorRangeMin = 0;
            colorRangeMax = 1;

            ColorRangeMin = 0;
            ColorRangeMax = 1;

            ProcessingParameters = string.Empty;

        }

        /// <summary>
        /// Not set by the constructor, so the translation starts at 0 on each axis.
        /// </summary>
        internal double translateX;
        internal double translateY;
        internal double translateZ;

        /// <summary>
        /// These internal fields are separate from the ColorRangeMin and ColorRangeMax properties,
        /// which use colorLimitMin and colorLimitMax. Setting one pair leaves the other unchanged.
        /// </summary>
        internal double colorRangeMin;
        internal double colorRangeMax;

        /// <summary>
        /// Gets/Sets the Processing Method
        /// </summary>
        private ProcessingMethod method;
        public ProcessingMethod Method
        {
            get { return method; }
            set { method = value; }
        }

        /// <summary>
        /// Gets/Sets the PostProcessing Method
        /// </summary>
        private PostprocessingMethod methodPost;
        public PostprocessingMethod MethodPost
        {
            get { return methodPost; }
            set { methodPost = value; }
        }

        

        /// <summary>
        /// Get/Sets the Lower Limits for data selections
        /// </summary>
        private double[] min;
        /// <summary>
        /// The array is returned by reference and the dialog writes its elements in place, so a
        /// replacement must still hold three entries.
        /// </summary>
        public double[] Min
        {
            get { return min; }
            set { min = value; }
        }

        
        /// <summary>
        /// Get/Sets the Upper Limits for data selection
        /// </summary>
        private double[] max;
        public double[] Max
        {
            get { return max; }
            set { max = value; }
        }
       
        
        /// <summary>
        /// Get/Sets Which if any Selections are applied to the Data
        /// </summary>
        private bool[] isCondition;
        public bool[] IsCondition
        {
            get { return isCondition; }
            set { isCondition = value; }
        }
        
        
        /// <summary>
        /// Gets/Sets the flag to move particles to center
        /// </summary>
        private bool isCenterParticles;
        public bool IsCenterParticles
        {
            get { return isCenterParticles; }
            set { isCenterParticles = value; }
        }

        /// <summary>
        /// Gets/Sets the flag to move bounding box to center of particles
        /// </summary>
     
        private bool isCenteringBoundingBox;
        public bool IsCenteringBoundingBox
        {
            get { return isCenteringBoundingBox; }
            set { isCenteringBoundingBox = value; }
        }
        
         
        /// <summary>
        /// Gets/Sets weather we apply filtering to the data post analysis
        /// </summary>
        private bool isFiltering;
        public bool IsFiltering
        {
            get { return isFiltering; }
            set { isFiltering = value; }
        }
        
        /// <summary>
        /// Gets/Sets the lower range for filtering
        /// </summary>
        private double filterMin;
        public double FilterMin
        {
            get { return filterMin; }
            set { filterMin = value; }
        }
        
       
        /// <summary>
        /// Gets/Sets the upper range for filtering
        /// </summary>
        private double filterMax;
        public double FilterMax
        {
            get { return filterMax; }
            set { filterMax = value; }
        }
        

       /// <summary>
       /// Gets/Sets an Scaling applied to the data set post processing
       /// </summary>
        private double scaling;
        public double Scaling
        {
            get { return scaling; }
            set { scaling = value; }
        }
        

        /// <summary>
        /// Gets/Sets the flag for Color range
        /// </summary>
        private bool isColorRange;
        public bool IsColorRange
        {
            get { return isColorRange; }
            set { isColorRange = value; }
        }
       
        /// <summary>
        /// Gets/Sets the lower limit for Description color range
        /// </summary>
        private double colorLimitMin;
        public double ColorRangeMin
        {
            get { return colorLimitMin; }
            set { colorLimitMin = value; }
        }

       /// <summary>
       /// Gets/Sets the upper limit for Description color range
       /// </summary>
        private double colorLimitMax;
        public double ColorRangeMax
        {
            get { return colorLimitMax; }
            set { colorLimitMax = value; }
        }
        

        /// <summary>
        /// Gets/Sets the parameters being passed to the processing method
        /// </summary>
        private string processingParameters;
        public string ProcessingParameters
        {
            get { return processingParameters; }
            set { processingParameters = value; }
        }
    }
}
