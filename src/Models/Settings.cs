/*
 * Plain models for one controller's settings, grouped the way DeviceController reads them.
 * ECUSetting holds one object per section, and JobSettings adds the two temperature correction
 * tables. Every type has a public parameterless constructor and get/set properties, which
 * XmlSerializer needs to write and read job files.
 */
using D07.Models.Enums;

namespace D07.Models.Settings
{
    public class ECUSetting
    {
        public Calibration Calibration { get; set; }

        public CarParmamters CarParmamters { get; set; }

        public Sensors Sensors { get; set; }

        public Switch Switch { get; set; }

        public GasPetrol GasPetrol { get; set; }

        public Diagnosis Diagnosis { get; set; }

        /// <summary>
        /// When GetECUSetting fills this, only ExtraThreshold is set; the heads and cells come from
        /// a separate GetMapTable call.
        /// </summary>
        public MapTable MapTable { get; set; }
    }

    /// <summary>
    /// Everything a job file holds: the ECU settings and both temperature correction tables.
    /// </summary>
    public class JobSettings : ECUSetting
    {
        public TempCorrectionSettings TempCorrection { get; set; }
    }

    public class Calibration
    {
        public int Alfa { get; set; }

        public int Offset { get; set; }

        public int MinThreshold { get; set; }

        /// <summary>
        /// Stored on the controller as 1 or 0; any register value other than 1 reads as false.
        /// </summary>
        public bool EnableMapTable { get; set; }

        public int PressErrorTime { get; set; }
    }

    public class CarParmamters
    {
        /// <summary>
        /// Any value the controller reports other than the Gas byte is read as Petrol.
        /// </summary>
        public FuelTypes FuelType { get; set; }

        public int Cylinders { get; set; }

        public int IgnitionType { get; set; }

        public int Injection { get; set; }

        public int PRMSource { get; set; }

        public bool NoInjAutoOff { get; set; }

        public bool HotStart { get; set; }

        public int SpeedThicken { get; set; }

        public int MaxOpenTime { get; set; }

        public int MinOpenTime { get; set; }
    }

    public class Sensors
    {
        public int ReducerTempSens { get; set; }

        public int GasTempSens { get; set; }

        public int LevelIndicatorSens { get; set; }

        public int GasLevel { get; set; }

        public int MiniGasTemp { get; set; }

        public int MAPPressFix { get; set; }

        public int LowLevelTime { get; set; }
    }

    public class Switch
    {
        public int SwitchTemp { get; set; }

        public int SwitchRPM { get; set; }

        public int SwitchMode { get; set; }

        public int OverlapTimes { get; set; }

        public int OperationalPress { get; set; }

        public int MinimumPress { get; set; }

        public int OrderDelay { get; set; }
    }

    public class GasPetrol
    {
        public int MinGasRPM { get; set; }

        /// <summary>
        /// The controller stores tenths, so 2.5 here is register value 25.
        /// </summary>
        public double PetrolSpeed { get; set; }

        public int PetrolTijiTime { get; set; }

        public int PetrolTime { get; set; }
    }

    /// <summary>
    /// Has no members, so it carries nothing to or from the controller.
    /// </summary>
    public class Diagnosis
    {
    }

    public class MapTable
    {
        public int[] RPMHeads { get; set; }

        public int[] TinjHeads { get; set; }

        /// <summary>
        /// Holds 64 cells (8 by 8) in register index order, as GetMapTable reads them.
        /// </summary>
        public int[] Data { get; set; }

        public int ExtraThreshold { get; set; }
    }

    public class TempCorrectionSettings
    {
        public TempCorrectionTable RedTemp { get; set; }

        public TempCorrectionTable GasTemp { get; set; }
    }

    /// <summary>
    /// Corrections[i] applies at temperature Temps[i].
    /// </summary>
    public class TempCorrectionTable
    {
        public int[] Temps { get; set; }

        public int[] Corrections { get; set; }
    }
}
