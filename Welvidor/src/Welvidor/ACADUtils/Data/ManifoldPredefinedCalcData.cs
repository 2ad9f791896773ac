namespace Welvidor.ACADUtils.Data
{
    /// <summary>
    /// Predefined manifold calculation values which are made known in a distribution manifold picking dialog menu.
    /// </summary>
    public class ManifoldPredefinedCalcData
    {
        /// <summary>
        /// Mandatory, always exists.
        /// </summary>
        public double DeltaT { get; set; }

        /// <summary>
        /// Optional values, may or may not exist.
        /// </summary>
        public double HeatingPower { get; set; }

        /// <summary>
        /// Optional values, may or may not exist.
        /// </summary>
        public double PressureDrop { get; set; }

        /// <summary>
        /// Optional values, may or may not exist.
        /// </summary>
        public bool UseTemperatureByPart { get; set; }

        /// <summary>
        /// Mode is 1 when the temperature is taken by part, otherwise 0.
        /// </summary>
        public int DeltaTMode
        {
            // This maps the flag to a number, with true giving 1 and false giving 0.
            get { return UseTemperatureByPart ? 1 : 0; }
            set
            {
                // Only the modes 0 and 1 are known.
                if (value < 0 || value > 1)
                    throw new System.Exception("Unidentified temperature mode.");

                // The value 1 sets the flag and 0 clears it.
                UseTemperatureByPart = value == 1;
            }
        }
    }
}
