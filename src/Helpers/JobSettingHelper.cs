/*
 * Keeps one static JobSettings snapshot for the whole client and moves it between the controller,
 * XML files and an embedded default resource. LoadFromDevice builds the snapshot from four
 * controller reads. LoadFromFile deserializes a file, or the embedded resource when no path is
 * given. If the device is connected and the connect mode is not Disable, it reads the device,
 * pushes only the fields that differ through SendDifferent, and reads the device again. Otherwise
 * the loaded data simply replaces the snapshot. SaveToFile writes the snapshot as XML.
 */
using System.IO;
using System.Xml.Serialization;
using D07.Models.Settings;
using System;
using D07.Devices;
using SerialPortsUtils.Exceptions;

namespace D07.Client.Helpers
{
    class JobSettingHelper
    {
        /// <summary>
        /// Static and shared by all callers. It is null until one of the load methods sets it.
        /// </summary>
        public static JobSettings JobSettings { get; set; }
        /// <summary>
        /// Replaces JobSettings with a fresh snapshot read from the controller; each read here may
        /// throw on timeout or bad data, and then JobSettings keeps what it held.
        /// </summary>
        public static void LoadFromDevice() {
           
            var ecu = DeviceController.Instence.GetECUSetting();
            var maptable = DeviceController.Instence.GetMapTable();

            var RedTemperature = DeviceController.Instence.GetRedTempCorrectionSettings();
            var GasTemperature = DeviceController.Instence.GetGasTempCorrectionSettings();

            JobSettings = new JobSettings();

            // TempCorrection gets its own object here, before its two parts are filled in at the
            // end of the method.
            JobSettings.TempCorrection = new TempCorrectionSettings();
            
            JobSettings.Calibration = ecu.Calibration;
            JobSettings.CarParmamters = ecu.CarParmamters;
            JobSettings.Sensors = ecu.Sensors;
            JobSettings.Switch = ecu.Switch;
            JobSettings.GasPetrol = ecu.GasPetrol;
            JobSettings.Diagnosis = ecu.Diagnosis;
            // The map table object comes from GetMapTable, but its ExtraThreshold is then
            // overwritten with the value from the ECU read. That ECU value is what SendDifferent
            // later compares against.
            JobSettings.MapTable = maptable;
            JobSettings.MapTable.ExtraThreshold = ecu.MapTable.ExtraThreshold;
            JobSettings.TempCorrection.RedTemp = RedTemperature;
            JobSettings.TempCorrection.GasTemp = GasTemperature;
        }
        /// <summary>
        /// Writes the current snapshot as XML, overwriting the target file.
        /// </summary>
        public static void SaveToFile(string file) {
            // When nothing has been loaded yet, the embedded default is loaded first. If the
            // device is connected at that moment, this path also pushes the defaults to the
            // controller through LoadFromFile.
            if (JobSettings == null) {
                JobSettingHelper.LoadFromFile();
            }
            try {
                var xmlSerializer = new XmlSerializer(typeof(JobSettings));

                // Overwrites the target file; errors are written to the console and passed on.
                using (StreamWriter streamWriter = new StreamWriter(file)) {
                    xmlSerializer.Serialize(streamWriter, JobSettings);
                }
            }
            catch (Exception ex) {
                Console.WriteLine(ex.Message);
                throw;
            }
        }
        /// <summary>
        /// With no path, the embedded default settings are read instead of a file. A
        /// deserialization error propagates to the caller and leaves JobSettings unchanged.
        /// </summary>
        public static void LoadFromFile(string file = null) {
            var xmlSerializer = new XmlSerializer(typeof(JobSettings));
            JobSettings temp = null;

            if (file == null) {
                using (StringReader stringReader = new StringReader(Properties.Resources.JobSetting)) {
                    temp = xmlSerializer.Deserialize(stringReader) as JobSettings;
                }
            }
            else {
                using (StreamReader streamReader = new StreamReader(file)) {
                    temp = xmlSerializer.Deserialize(streamReader) as JobSettings;
                }
            }

            // If deserialization yields null, the method ends without changing JobSettings.
            if (temp != null) {

                if (DeviceController.Instence.Status.IsConniction && SharedValueHelper.ConnictMode != UI.ConnictModes.Disable) {
                    // The current read timeout is saved so the finally block can restore it, even
                    // when a device read throws.
                    int timeOut = DeviceController.Instence.Setting.ReadTimeOut;
                    try {
                        // The timeout stays raised for the whole read, write and read sequence
                        // below.
                        DeviceController.Instence.Setting.ReadTimeOut = 3600;
                      
                        // The first read gives the baseline that SendDifferent compares the loaded
                        // settings against. It also makes sure JobSettings is not null there.
                        JobSettingHelper.LoadFromDevice();
                        // SendDifferent catches and logs its own exceptions. An exception that
                        // reaches the catch below therefore comes from one of the two
                        // LoadFromDevice reads.
                        SendDifferent(temp);
                        // Reading again means JobSettings shows what the controller now holds, not
                        // what the file asked for. A setter that failed or was skipped shows up as
                        // the old value.
                        JobSettingHelper.LoadFromDevice();
                    }
                    catch (Exception ex) {
                        Console.WriteLine(ex.Message);
                        throw;
                    }
                    finally {
                        DeviceController.Instence.Setting.ReadTimeOut = timeOut;
                    }
                }
                else {
                    // Offline, or with connect mode Disable, the loaded settings are only kept in
                    // memory and nothing is sent.
                    JobSettings = temp;
                }
            }


        }

        /// <summary>
        /// Compares each field of the device snapshot in JobSettings with the loaded settings and
        /// calls the matching setter only when they differ. Unchanged fields cost no device
        /// traffic. The first exception stops all remaining writes and is only written to the
        /// console, so the controller can be left partly updated. The caller's second
        /// LoadFromDevice shows the result.
        /// </summary>
        private static void SendDifferent(JobSettings temp) {
            try {
                if (JobSettings.Calibration.Alfa != temp.Calibration.Alfa) {
                    DeviceController.Instence.SetAlfa(temp.Calibration.Alfa);
                }

                if (JobSettings.Calibration.Offset != temp.Calibration.Offset) {
                    DeviceController.Instence.SetOffset(temp.Calibration.Offset);
                }

                if (JobSettings.Calibration.MinThreshold != temp.Calibration.MinThreshold) {
                    DeviceController.Instence.SetMinThreshold(temp.Calibration.MinThreshold);
                }

                if (JobSettings.Calibration.EnableMapTable != temp.Calibration.EnableMapTable) {
                    DeviceController.Instence.SetEnableMapTable(temp.Calibration.EnableMapTable);
                }

                if (JobSettings.GasPetrol.MinGasRPM != temp.GasPetrol.MinGasRPM) {
                    DeviceController.Instence.SetMinGasRPM(temp.GasPetrol.MinGasRPM);
                }

                if (JobSettings.Calibration.PressErrorTime != temp.Calibration.PressErrorTime) {
                    DeviceController.Instence.SetPressErrorTime(temp.Calibration.PressErrorTime);
                }

                if (JobSettings.CarParmamters.FuelType != temp.CarParmamters.FuelType) {
                    DeviceController.Instence.SetFuelType(temp.CarParmamters.FuelType);
                }

                if (JobSettings.CarParmamters.Cylinders != temp.CarParmamters.Cylinders) {
                    DeviceController.Instence.SetCylinders(temp.CarParmamters.Cylinders);
                }

                if (JobSettings.CarParmamters.IgnitionType != temp.CarParmamters.IgnitionType) {
                    DeviceController.Instence.SetIgnitionType(temp.CarParmamters.IgnitionType);
                }

                if (JobSettings.CarParmamters.Injection != temp.CarParmamters.Injection) {
                    DeviceController.Instence.SetInjection(temp.CarParmamters.Injection);
                }

                if (JobSettings.CarParmamters.PRMSource != temp.CarParmamters.PRMSource) {
                    DeviceController.Instence.SetPRMSource(temp.CarParmamters.PRMSource);
                }

                if (JobSettings.CarParmamters.NoInjAutoOff != temp.CarParmamters.NoInjAutoOff) {
                    DeviceController.Instence.SetNoInjAutoOff(temp.CarParmamters.NoInjAutoOff);
                }


                if (JobSettings.CarParmamters.HotStart != temp.CarParmamters.HotStart) {
                    DeviceController.Instence.SetHotStart(temp.CarParmamters.HotStart);
                }

                if (JobSettings.MapTable.RPMHeads != temp.MapTable.RPMHeads) {
                    DeviceController.Instence.SetMapRPM(temp.MapTable.RPMHeads);
                }

                if (JobSettings.MapTable.TinjHeads != temp.MapTable.TinjHeads) {
                    DeviceController.Instence.SetMapTinjHead(temp.MapTable.TinjHeads);
                }

                // One write per differing cell. The index is the same in both tables and the loop
                // bound comes from the device's array. For example, if only cells 3 and 7 differ,
                // SetMapContent is called twice, with indices 3 and 7.
                for (int i = 0; i < JobSettings.MapTable.Data.Length; i++) {
                    if (JobSettings.MapTable.Data[i] != temp.MapTable.Data[i]) {
                        DeviceController.Instence.SetMapContent(temp.MapTable.Data[i], i);
                    }
                }


                if (JobSettings.MapTable.ExtraThreshold != temp.MapTable.ExtraThreshold) {
                    DeviceController.Instence.SetExtraThreshold(temp.MapTable.ExtraThreshold);
                }


                if (JobSettings.Sensors.ReducerTempSens != temp.Sensors.ReducerTempSens) {
                    DeviceController.Instence.SetReducerTempSens(temp.Sensors.ReducerTempSens);
                }

                if (JobSettings.Sensors.GasTempSens != temp.Sensors.GasTempSens) {
                    DeviceController.Instence.SetGasTempSens(temp.Sensors.GasTempSens);
                }

                if (JobSettings.Sensors.LevelIndicatorSens != temp.Sensors.LevelIndicatorSens) {
                    DeviceController.Instence.SetLevelIndicatorSens(temp.Sensors.LevelIndicatorSens);
                }

                if (JobSettings.Sensors.GasLevel != temp.Sensors.GasLevel) {
                    DeviceController.Instence.SetGasLevel(temp.Sensors.GasLevel);
                }

                if (JobSettings.Sensors.MiniGasTemp != temp.Sensors.MiniGasTemp) {
                    DeviceController.Instence.SetMiniGasTemp(temp.Sensors.MiniGasTemp);
                }

                if (JobSettings.Sensors.MAPPressFix != temp.Sensors.MAPPressFix) {
                    DeviceController.Instence.SetMapPressFix(temp.Sensors.MAPPressFix);
                }

                if (JobSettings.Sensors.LowLevelTime != temp.Sensors.LowLevelTime) {
                    DeviceController.Instence.SetLowLevelTimeValue(temp.Sensors.LowLevelTime);
                }


                if (JobSettings.Switch.SwitchTemp != temp.Switch.SwitchTemp) {
                    DeviceController.Instence.SetSwitchTemp(temp.Switch.SwitchTemp);
                }

                if (JobSettings.Switch.SwitchRPM != temp.Switch.SwitchRPM) {
                    DeviceController.Instence.SetSwitchRPM(temp.Switch.SwitchRPM);
                }

                if (JobSettings.Switch.SwitchMode != temp.Switch.SwitchMode) {
                    DeviceController.Instence.SetSwitchMode(temp.Switch.SwitchMode);
                }

                if (JobSettings.Switch.OverlapTimes != temp.Switch.OverlapTimes) {
                    DeviceController.Instence.SetOverlapTimes(temp.Switch.OverlapTimes);
                }

                if (JobSettings.Switch.OperationalPress != temp.Switch.OperationalPress) {
                    DeviceController.Instence.SetOperationalPress(temp.Switch.OperationalPress);
                }

                if (JobSettings.Switch.MinimumPress != temp.Switch.MinimumPress) {
                    DeviceController.Instence.SetMinimumPress(temp.Switch.MinimumPress);
                }

                if (JobSettings.Switch.OrderDelay != temp.Switch.OrderDelay) {
                    DeviceController.Instence.SetOrderDelay(temp.Switch.OrderDelay);
                }


                // The four temperature-correction loops below work the same way, index by index.
                // Temperature points and correction values are sent by separate setters for the
                // reducer and gas tables.
                for (int i = 0; i < JobSettings.TempCorrection.RedTemp.Temps.Length; i++) {
                    if (JobSettings.TempCorrection.RedTemp.Temps[i] != temp.TempCorrection.RedTemp.Temps[i]) {
                        DeviceController.Instence.SetRedTempCorrection(temp.TempCorrection.RedTemp.Temps[i], i);
                    }
                }

                for (int i = 0; i < JobSettings.TempCorrection.RedTemp.Corrections.Length; i++) {
                    if (JobSettings.TempCorrection.RedTemp.Corrections[i] != temp.TempCorrection.RedTemp.Corrections[i]) {
                        DeviceController.Instence.SetRedTempValueCorrection(temp.TempCorrection.RedTemp.Corrections[i], i);
                    }
                }

                for (int i = 0; i < JobSettings.TempCorrection.GasTemp.Temps.Length; i++) {
                    if (JobSettings.TempCorrection.GasTemp.Temps[i] != temp.TempCorrection.GasTemp.Temps[i]) {
                        DeviceController.Instence.SetGasTempCorrection(temp.TempCorrection.GasTemp.Temps[i], i);
                    }
                }

                for (int i = 0; i < JobSettings.TempCorrection.GasTemp.Corrections.Length; i++) {
                    if (JobSettings.TempCorrection.GasTemp.Corrections[i] != temp.TempCorrection.GasTemp.Corrections[i]) {
                        DeviceController.Instence.SetGasTempValueCorrection(temp.TempCorrection.GasTemp.Corrections[i], i);
                    }
                }

                if (JobSettings.GasPetrol.PetrolSpeed != temp.GasPetrol.PetrolSpeed) {
                    // The value is converted to float before it is sent.
                    DeviceController.Instence.SetPetrolSpeed((float)temp.GasPetrol.PetrolSpeed);
                }

                if (JobSettings.GasPetrol.PetrolTijiTime != temp.GasPetrol.PetrolTijiTime) {
                    DeviceController.Instence.SetPetrolTijiTime(temp.GasPetrol.PetrolTijiTime);
                }

                if (JobSettings.GasPetrol.PetrolTime != temp.GasPetrol.PetrolTime) {
                    DeviceController.Instence.SetPetrolTime(temp.GasPetrol.PetrolTime);
                }

                // SpeedThicken is sent through SetEnrichment, and the two open times that follow
                // through the injector time setters.
                if (JobSettings.CarParmamters.SpeedThicken != temp.CarParmamters.SpeedThicken) {
                    DeviceController.Instence.SetEnrichment(temp.CarParmamters.SpeedThicken);
                }

                if (JobSettings.CarParmamters.MaxOpenTime != temp.CarParmamters.MaxOpenTime) {
                    DeviceController.Instence.SetInjectorMaxTime(temp.CarParmamters.MaxOpenTime);
                }

                if (JobSettings.CarParmamters.MinOpenTime != temp.CarParmamters.MinOpenTime) {
                    DeviceController.Instence.SetInjectorMinTime(temp.CarParmamters.MinOpenTime);
                }
            }
            catch (TimeoutException ex) {
                Console.WriteLine(ex);
            }
            catch (ReadErrorDataException ex) {
                Console.WriteLine(ex);
            }
            catch (Exception ex) {
                Console.WriteLine(ex);
            }
        }
    }
}
