/*
 * Exercises JobSettingHelper against DeviceController.Instence. The agent's registers live in a
 * static dictionary, so values written in one test survive into the next. Dispose therefore puts
 * the mode back to Enable and disconnects, and a test that corrupts a register restores it. Each
 * test gets its own temp file from Path.GetTempFileName, which Dispose deletes.
 */
using System;
using System.IO;
using System.Xml.Serialization;
using D07.Client.Helpers;
using D07.Client.UI;
using D07.Devices;
using D07.Models.Enums;
using D07.Models.Settings;
using SerialPortsUtils.BaseSerialPortAgent;
using SerialPortsUtils.Exceptions;
using Xunit;

namespace D07.Client.Tests
{
    public class JobSettingTests : IDisposable
    {
        private readonly string file = Path.GetTempFileName();

        public void Dispose() {
            SharedValueHelper.ConnictMode = ConnictModes.Enable;
            DeviceController.Instence.Disconnect();
            File.Delete(file);
        }

        private JobSettings ReadFile() {
            using (var reader = new StreamReader(file)) {
                return (JobSettings)new XmlSerializer(typeof(JobSettings)).Deserialize(reader);
            }
        }

        /// <summary>
        /// Values written directly on the controller must reach every section, including the map
        /// cell at the last index and the gas correction at the last of its 8 points.
        /// </summary>
        [Fact]
        public void LoadFromDevice_ReadsEverySectionWithItsWireValues() {
            var device = DeviceController.Instence;
            device.Connect("COM1");
            device.SetFuelType(FuelTypes.Gas);
            device.SetHotStart(true);
            // Stored as register value 25 and read back as 25 / 10.0.
            device.SetPetrolSpeed(2.5f);
            device.SetMapContent(77, 63);
            device.SetGasTempValueCorrection(-3, 7);
            device.SetExtraThreshold(9);

            JobSettingHelper.LoadFromDevice();

            var read = JobSettingHelper.JobSettings;
            Assert.Equal(FuelTypes.Gas, read.CarParmamters.FuelType);
            Assert.True(read.CarParmamters.HotStart);
            Assert.Equal(2.5, read.GasPetrol.PetrolSpeed);
            Assert.Equal(64, read.MapTable.Data.Length);
            Assert.Equal(77, read.MapTable.Data[63]);
            Assert.Equal(9, read.MapTable.ExtraThreshold);
            Assert.Equal(-3, read.TempCorrection.GasTemp.Corrections[7]);
            Assert.Equal(8, read.TempCorrection.RedTemp.Temps.Length);

            device.Disconnect();
            // Once disconnected, SendAndRead throws TimeoutException; the failed load must leave
            // the object loaded before it in place.
            Assert.Throws<TimeoutException>(() => JobSettingHelper.LoadFromDevice());
            Assert.Same(read, JobSettingHelper.JobSettings);
        }

        [Fact]
        public void SaveToFile_NothingLoaded_WritesTheDefaults() {
            // Null means nothing is loaded, so saving writes the defaults: Gas, 4 cylinders, 64
            // cells and 8-point tables.
            JobSettingHelper.JobSettings = null;

            JobSettingHelper.SaveToFile(file);

            var saved = ReadFile();
            Assert.Equal(FuelTypes.Gas, saved.CarParmamters.FuelType);
            Assert.Equal(4, saved.CarParmamters.Cylinders);
            Assert.Equal(64, saved.MapTable.Data.Length);
            Assert.Equal(8, saved.TempCorrection.RedTemp.Corrections.Length);

            // A path inside a directory that doesn't exist fails with DirectoryNotFoundException
            // instead of the directory being created.
            Assert.Throws<DirectoryNotFoundException>(() => JobSettingHelper.SaveToFile(Path.Combine(file + ".missing", "settings.xml")));
        }

        [Fact]
        public void LoadFromFile_OfflineMode_AdoptsTheFileAndSendsNothing() {
            DeviceController.Instence.Connect("COM1");
            DeviceController.Instence.SetCylinders(6);
            // The controller holds 6 cylinders and the default file 4; with Disable the file's
            // value is taken in memory while the register keeps 6.
            SharedValueHelper.ConnictMode = ConnictModes.Disable;

            JobSettingHelper.LoadFromFile();

            Assert.Equal(4, JobSettingHelper.JobSettings.CarParmamters.Cylinders);
            Assert.Equal(6, DeviceController.Instence.GetECUSetting().CarParmamters.Cylinders);
        }

        [Fact]
        public void LoadFromFile_Connected_WritesWhatDiffersAndReadsItBack() {
            var device = DeviceController.Instence;
            device.Connect("COM1");
            // Petrol on the controller against Gas in the default file gives the load at least one
            // difference to write.
            device.SetFuelType(FuelTypes.Petrol);
            JobSettingHelper.JobSettings = null;
            JobSettingHelper.SaveToFile(file);
            var wanted = ReadFile();
            // Travels as register value 23 and must read back as 2.3.
            wanted.GasPetrol.PetrolSpeed = 2.3;
            wanted.MapTable.Data[5] = 123;
            wanted.MapTable.TinjHeads[7] = 31;
            wanted.TempCorrection.RedTemp.Temps[2] = 25;
            wanted.TempCorrection.GasTemp.Corrections[3] = -9;
            using (var writer = new StreamWriter(file)) {
                new XmlSerializer(typeof(JobSettings)).Serialize(writer, wanted);
            }

            JobSettingHelper.LoadFromFile(file);
            // Saving after the load writes what JobSettings now holds, so the asserts check the
            // values the load read back.
            JobSettingHelper.SaveToFile(file);

            var saved = ReadFile();
            Assert.Equal(FuelTypes.Gas, saved.CarParmamters.FuelType);
            Assert.Equal(2.3, saved.GasPetrol.PetrolSpeed);
            Assert.Equal(123, saved.MapTable.Data[5]);
            Assert.Equal(31, saved.MapTable.TinjHeads[7]);
            Assert.Equal(25, saved.TempCorrection.RedTemp.Temps[2]);
            Assert.Equal(-9, saved.TempCorrection.GasTemp.Corrections[3]);
            Assert.Equal(wanted.Sensors.MiniGasTemp, device.GetECUSetting().Sensors.MiniGasTemp);
            // Loading leaves the line's read timeout at its default of 1000 ms.
            Assert.Equal(1000, device.Setting.ReadTimeOut);

            // A short reply from the Alfa register (command 0x01) fails the read, and the load says so.
            var line = new SerialPortAgent();
            line.Open();
            line.SendAndRead(new byte[] { 0x01, 0, 0xFF });
            try {
                Assert.Throws<ReadErrorDataException>(() => JobSettingHelper.LoadFromFile(file));
            }
            finally {
                // Restores Alfa to 4 bytes so later tests read it normally.
                device.SetAlfa(0);
            }
        }
    }
}
