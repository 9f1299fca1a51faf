using LandaDex;

namespace Symerix.PlcControls
{
    /// <summary>
    /// Interface with Methoods to convert between Tag Values and RealWorld Inegers
    /// Can be used from outside control classes to userdefined user classes or other.
    /// </summary>
    public interface IPlcWriter
    {
        /// <summary>
        /// Values pass through this interface as double, together with range limits and a maximum
        /// decimal count.
        /// </summary>
        double GetPlcValue();
        void SetPlcValue(double aValue);
        double WriterMinimum { get; set; }
        double WriterMaximum { get; set; }
        int WriterMaxDecimals { get; set; }
    }
}
