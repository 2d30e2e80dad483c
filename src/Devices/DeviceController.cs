/*
 * Reads and writes the D07 controller's settings one register at a time through a single serial
 * agent. Every public getter and setter goes through Read, ReadTable, Write or WriteTable, which
 * build the { command, index[, value] } frame and call SendAndRead. Reads insist on a 4-byte
 * answer. Getters build the model classes from many round trips made one after another, and
 * setters push one register or one table at a time. Connect must come before any register call,
 * because a closed agent throws TimeoutException. Instence makes one controller, with one
 * connection state, shared by the whole process.
 */
using System;
using System.Linq;
using D07.Client;
using D07.Models.Enums;
using D07.Models.Settings;
using SerialPortsUtils.BaseSerialPortAgent;
using SerialPortsUtils.Exceptions;

namespace D07.Devices
{
    /// <summary>
    /// The D07 controller on its serial line. Every setting is one register, addressed by a command
    /// byte and an index byte: a read sends { command, index }, a write adds the value as a
    /// little-endian Int32, and the controller answers with the register's 4 value bytes.
    /// </summary>
    public class DeviceController
    {
        /// <summary>
        /// Map table size: 8 RPM heads by 8 injection-time heads gives 64 cells, each read as its
        /// own register index from 0 to 63.
        /// </summary>
        public const int MapRPMCount = 8;

        public const int MapTinjCount = 8;

        public const int MapCellCount = MapRPMCount * MapTinjCount;

        /// <summary>
        /// Points per temperature correction table: Temps and Corrections are each read as 8
        /// indexed registers.
        /// </summary>
        public const int TempPointCount = 8;

        /// <summary>
        /// The single shared controller: every caller, the tests included, talks through this one
        /// agent and its connection state.
        /// </summary>
        public static readonly DeviceController Instence = new DeviceController();

        /// <summary>
        /// Status and Setting below hand out this agent's live objects, so a change made through
        /// Setting affects later sends.
        /// </summary>
        private readonly SerialPortAgent agent = new SerialPortAgent();

        /// <summary>
        /// Command byte for each register. Groups start at 0x01, 0x10, 0x20 and so on up to 0x60,
        /// and each later member counts up by one: FuelType is 0x10, Cylinders 0x11 and
        /// InjectorMinTime 0x19. Reordering or inserting a member shifts every later code in its
        /// group.
        /// </summary>
        private enum Commands : byte
        {
            Alfa = 0x01, Offset, MinThreshold, EnableMapTable, PressErrorTime,
            FuelType = 0x10, Cylinders, IgnitionType, Injection, PRMSource, NoInjAutoOff, HotStart,
            Enrichment, InjectorMaxTime, InjectorMinTime,
            ReducerTempSens = 0x20, GasTempSens, LevelIndicatorSens, GasLevel, MiniGasTemp, MapPressFix,
            LowLevelTime,
            SwitchTemp = 0x30, SwitchRPM, SwitchMode, OverlapTimes, OperationalPress, MinimumPress,
            OrderDelay,
            MinGasRPM = 0x40, PetrolSpeed, PetrolTijiTime, PetrolTime,
            MapRPM = 0x50, MapTinjHead, MapContent, ExtraThreshold,
            RedTemp = 0x60, RedTempCorrection, GasTemp, GasTempCorrection
        }

        public SerialPortStatus Status {
            get { return agent.Status; }
        }

        public SerialPortSetting Setting {
            get { return agent.Setting; }
        }

        /// <summary>
        /// The port name is set before opening so that Open uses it, and it stays in Setting
        /// afterwards.
        /// </summary>
        public void Connect(string portName) {
            agent.Setting.PortName = portName;
            agent.Open();
        }

        public void Disconnect() {
            agent.Close();
        }

        /// <summary>
        /// One round trip: sends { command, index } and converts the 4 answer bytes with
        /// BitConverter.ToInt32. Any other length throws ReadErrorDataException naming the
        /// register, for example a 1-byte answer from Alfa[0]. The index is cast to a byte, so it
        /// must stay within 0..255.
        /// </summary>
        private int Read(Commands command, int index = 0) {
            byte[] reply = agent.SendAndRead(new byte[] { (byte)command, (byte)index });
            if (reply.Length != 4)
                throw new ReadErrorDataException("Register " + command + "[" + index + "] answered " + reply.Length + " bytes instead of 4");
            return BitConverter.ToInt32(reply, 0);
        }

        /// <summary>
        /// Reads indices 0 to count-1 in order, one round trip each; the first failure aborts the
        /// whole table and nothing is returned.
        /// </summary>
        private int[] ReadTable(Commands command, int count) {
            return Enumerable.Range(0, count).Select(i => Read(command, i)).ToArray();
        }

        /// <summary>
        /// The frame is { command, index } followed by the 4 bytes of BitConverter.GetBytes(value),
        /// 6 bytes in all; Cylinders = 6 at index 0 sends 0x11, 0x00, 0x06, 0x00, 0x00, 0x00 on a
        /// little-endian host. The answer is not examined, so only an exception from SendAndRead
        /// shows that a write failed.
        /// </summary>
        private void Write(Commands command, int value, int index = 0) {
            agent.SendAndRead(new byte[] { (byte)command, (byte)index }.Concat(BitConverter.GetBytes(value)).ToArray());
        }

        /// <summary>
        /// Writes values[i] to index i from 0 upwards. A shorter array leaves the higher indices
        /// untouched, and an exception stops the loop with the earlier indices already written.
        /// </summary>
        private void WriteTable(Commands command, int[] values) {
            for (int i = 0; i < values.Length; i++) {
                Write(command, values[i], i);
            }
        }

        /// <summary>
        /// Makes 34 reads one after another, in the order written, since object initializers run
        /// top to bottom; any failed read throws and no partial setting comes back. A flag is true
        /// only when its register holds exactly 1. FuelType is Gas only when it equals
        /// ValueConvert's Gas byte, and any other value becomes Petrol. PetrolSpeed is divided by
        /// 10, so 25 becomes 2.5. Diagnosis is empty and the map heads and cells stay null.
        /// </summary>
        public ECUSetting GetECUSetting() {
            return new ECUSetting {
                Calibration = new Calibration {
                    Alfa = Read(Commands.Alfa),
                    Offset = Read(Commands.Offset),
                    MinThreshold = Read(Commands.MinThreshold),
                    EnableMapTable = Read(Commands.EnableMapTable) == 1,
                    PressErrorTime = Read(Commands.PressErrorTime)
                },
                CarParmamters = new CarParmamters {
                    FuelType = Read(Commands.FuelType) == new ValueConvert().ToByte(FuelTypes.Gas) ? FuelTypes.Gas : FuelTypes.Petrol,
                    Cylinders = Read(Commands.Cylinders),
                    IgnitionType = Read(Commands.IgnitionType),
                    Injection = Read(Commands.Injection),
                    PRMSource = Read(Commands.PRMSource),
                    NoInjAutoOff = Read(Commands.NoInjAutoOff) == 1,
                    HotStart = Read(Commands.HotStart) == 1,
                    SpeedThicken = Read(Commands.Enrichment),
                    MaxOpenTime = Read(Commands.InjectorMaxTime),
                    MinOpenTime = Read(Commands.InjectorMinTime)
                },
                Sensors = new Sensors {
                    ReducerTempSens = Read(Commands.ReducerTempSens),
                    GasTempSens = Read(Commands.GasTempSens),
                    LevelIndicatorSens = Read(Commands.LevelIndicatorSens),
                    GasLevel = Read(Commands.GasLevel),
                    MiniGasTemp = Read(Commands.MiniGasTemp),
                    MAPPressFix = Read(Commands.MapPressFix),
                    LowLevelTime = Read(Commands.LowLevelTime)
                },
                Switch = new Switch {
                    SwitchTemp = Read(Commands.SwitchTemp),
                    SwitchRPM = Read(Commands.SwitchRPM),
                    SwitchMode = Read(Commands.SwitchMode),
                    OverlapTimes = Read(Commands.OverlapTimes),
                    OperationalPress = Read(Commands.OperationalPress),
                    MinimumPress = Read(Commands.MinimumPress),
                    OrderDelay = Read(Commands.OrderDelay)
                },
                GasPetrol = new GasPetrol {
                    MinGasRPM = Read(Commands.MinGasRPM),
                    PetrolSpeed = Read(Commands.PetrolSpeed) / 10.0,
                    PetrolTijiTime = Read(Commands.PetrolTijiTime),
                    PetrolTime = Read(Commands.PetrolTime)
                },
                Diagnosis = new Diagnosis(),
                // Only the threshold here; the heads and cells come from GetMapTable.
                MapTable = new MapTable { ExtraThreshold = Read(Commands.ExtraThreshold) }
            };
        }

        /// <summary>
        /// Makes 80 reads: 8 RPM heads, 8 injection-time heads, then 64 cells. ExtraThreshold is
        /// not read here and stays 0, so it has to be taken from GetECUSetting.
        /// </summary>
        public MapTable GetMapTable() {
            return new MapTable {
                RPMHeads = ReadTable(Commands.MapRPM, MapRPMCount),
                TinjHeads = ReadTable(Commands.MapTinjHead, MapTinjCount),
                Data = ReadTable(Commands.MapContent, MapCellCount)
            };
        }

        /// <summary>
        /// Makes 16 reads: the 8 temperature points from RedTemp, then the 8 corrections from
        /// RedTempCorrection, paired by index.
        /// </summary>
        public TempCorrectionTable GetRedTempCorrectionSettings() {
            return new TempCorrectionTable {
                Temps = ReadTable(Commands.RedTemp, TempPointCount),
                Corrections = ReadTable(Commands.RedTempCorrection, TempPointCount)
            };
        }

        /// <summary>
        /// Same layout as the reducer table, read from the GasTemp and GasTempCorrection registers.
        /// </summary>
        public TempCorrectionTable GetGasTempCorrectionSettings() {
            return new TempCorrectionTable {
                Temps = ReadTable(Commands.GasTemp, TempPointCount),
                Corrections = ReadTable(Commands.GasTempCorrection, TempPointCount)
            };
        }

        public void SetAlfa(int value) { Write(Commands.Alfa, value); }

        public void SetOffset(int value) { Write(Commands.Offset, value); }

        public void SetMinThreshold(int value) { Write(Commands.MinThreshold, value); }

        /// <summary>
        /// Booleans go out as 1 or 0, which matches the == 1 test used when reading.
        /// </summary>
        public void SetEnableMapTable(bool value) { Write(Commands.EnableMapTable, value ? 1 : 0); }

        public void SetPressErrorTime(int value) { Write(Commands.PressErrorTime, value); }

        /// <summary>
        /// Sends the controller's byte for the fuel type; ValueConvert throws ArgumentException for
        /// a value outside the enum before anything is sent.
        /// </summary>
        public void SetFuelType(FuelTypes value) { Write(Commands.FuelType, new ValueConvert().ToByte(value)); }

        public void SetCylinders(int value) { Write(Commands.Cylinders, value); }

        public void SetIgnitionType(int value) { Write(Commands.IgnitionType, value); }

        public void SetInjection(int value) { Write(Commands.Injection, value); }

        public void SetPRMSource(int value) { Write(Commands.PRMSource, value); }

        public void SetNoInjAutoOff(bool value) { Write(Commands.NoInjAutoOff, value ? 1 : 0); }

        public void SetHotStart(bool value) { Write(Commands.HotStart, value ? 1 : 0); }

        public void SetEnrichment(int value) { Write(Commands.Enrichment, value); }

        public void SetInjectorMaxTime(int value) { Write(Commands.InjectorMaxTime, value); }

        public void SetInjectorMinTime(int value) { Write(Commands.InjectorMinTime, value); }

        public void SetReducerTempSens(int value) { Write(Commands.ReducerTempSens, value); }

        public void SetGasTempSens(int value) { Write(Commands.GasTempSens, value); }

        public void SetLevelIndicatorSens(int value) { Write(Commands.LevelIndicatorSens, value); }

        public void SetGasLevel(int value) { Write(Commands.GasLevel, value); }

        public void SetMiniGasTemp(int value) { Write(Commands.MiniGasTemp, value); }

        public void SetMapPressFix(int value) { Write(Commands.MapPressFix, value); }

        public void SetLowLevelTimeValue(int value) { Write(Commands.LowLevelTime, value); }

        public void SetSwitchTemp(int value) { Write(Commands.SwitchTemp, value); }

        public void SetSwitchRPM(int value) { Write(Commands.SwitchRPM, value); }

        public void SetSwitchMode(int value) { Write(Commands.SwitchMode, value); }

        public void SetOverlapTimes(int value) { Write(Commands.OverlapTimes, value); }

        public void SetOperationalPress(int value) { Write(Commands.OperationalPress, value); }

        public void SetMinimumPress(int value) { Write(Commands.MinimumPress, value); }

        public void SetOrderDelay(int value) { Write(Commands.OrderDelay, value); }

        public void SetMinGasRPM(int value) { Write(Commands.MinGasRPM, value); }

        /// <summary>
        /// The controller holds the speed in tenths.
        /// </summary>
        public void SetPetrolSpeed(float value) { Write(Commands.PetrolSpeed, (int)Math.Round(value * 10)); }

        public void SetPetrolTijiTime(int value) { Write(Commands.PetrolTijiTime, value); }

        public void SetPetrolTime(int value) { Write(Commands.PetrolTime, value); }

        /// <summary>
        /// Writes the whole head array, one register per element; GetMapTable reads back only
        /// indices 0 to 7.
        /// </summary>
        public void SetMapRPM(int[] values) { WriteTable(Commands.MapRPM, values); }

        public void SetMapTinjHead(int[] values) { WriteTable(Commands.MapTinjHead, values); }

        /// <summary>
        /// Writes one cell at a time; index 0..63 follows the order of GetMapTable's Data.
        /// </summary>
        public void SetMapContent(int value, int index) { Write(Commands.MapContent, value, index); }

        public void SetExtraThreshold(int value) { Write(Commands.ExtraThreshold, value); }

        /// <summary>
        /// Writes a temperature point of the reducer table to the RedTemp register;
        /// SetRedTempValueCorrection writes the correction at the same index.
        /// </summary>
        public void SetRedTempCorrection(int value, int index) { Write(Commands.RedTemp, value, index); }

        public void SetRedTempValueCorrection(int value, int index) { Write(Commands.RedTempCorrection, value, index); }

        /// <summary>
        /// Gas table counterpart: this writes the temperature point, and SetGasTempValueCorrection
        /// writes the correction.
        /// </summary>
        public void SetGasTempCorrection(int value, int index) { Write(Commands.GasTemp, value, index); }

        public void SetGasTempValueCorrection(int value, int index) { Write(Commands.GasTempCorrection, value, index); }
    }
}
