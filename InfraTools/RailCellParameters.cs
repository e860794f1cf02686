using Welrelix.MSCommon64;

namespace InfraTools
{
    /// <summary>
    /// The values of the cell dialogs, lengths in master units
    /// </summary>
    class RailCellParameters
    {
        public string cellName = "";
        public double startOffset;
        public double sideOffset;
        public double zOffset;
        public int cellCount;
        public double cellDistance;
        public bool placeHorizontal;

        /// <summary>
        /// A copy with the lengths in UOR
        /// </summary>
        public RailCellParameters GetUORCopy()
        {
            // The clone keeps the name, count and flag, and only the four lengths are converted.
            // Call this once on a master-unit instance, never on its result.
            RailCellParameters copy = (RailCellParameters)MemberwiseClone();
            copy.startOffset = DgnHelper.MU2UOR(startOffset);
            copy.sideOffset = DgnHelper.MU2UOR(sideOffset);
            copy.zOffset = DgnHelper.MU2UOR(zOffset);
            copy.cellDistance = DgnHelper.MU2UOR(cellDistance);
            return copy;
        }
    }
}
