/*
 * Checks CMDHelper's error handling and locking, and the bytes ValueConvert gives each fuel type.
 * The lock tests probe CMDHelper._SyncRoot from a second thread with Monitor.TryEnter. A probe
 * from the calling thread would always succeed, because Monitor lets the owning thread enter
 * again.
 */
using System;
using System.Threading;
using D07.Client.Helpers;
using D07.Models.Enums;
using D07.Models.Settings;
using SerialPortsUtils.Exceptions;
using Xunit;

namespace D07.Client.Tests
{
    public class CMDHelperTests
    {
        [Fact]
        public void CMDWarperWithLock_BadDataOrOtherError_ReturnsFalseAndOnlyBadDataReachesItsHandler() {
            ReadErrorDataException caught = null;
            var helper = new CMDHelper { ReadErrorDataHandler = ex => caught = ex };
            ECUSetting model;

            // A ReadErrorDataException makes the call return false, leaves the out model at its
            // default of null and passes the exception to ReadErrorDataHandler.
            Assert.False(helper.CMDWarperWithLock<ECUSetting>(() => { throw new ReadErrorDataException("short reply"); }, out model));
            Assert.Null(model);
            Assert.Equal("short reply", caught.Message);

            caught = null;
            // Other exceptions also give false but do not reach that handler.
            Assert.False(helper.CMDWarperWithLock(() => { throw new InvalidOperationException(); }));
            Assert.Null(caught);
        }

        [Fact]
        public void CMDWarperWithLock_HoldsTheLockSharedByEveryHelperUntilDone() {
            Func<bool> otherThreadGetsLock = () => {
                bool got = false;
                var thread = new Thread(() => {
                    got = Monitor.TryEnter(CMDHelper._SyncRoot);
                    if (got)
                        Monitor.Exit(CMDHelper._SyncRoot);
                });
                thread.Start();
                thread.Join();
                return got;
            };
            bool lockedDuringCall = false;
            string model;

            // The probe must fail inside the action and succeed after the call, which shows the
            // lock is released.
            Assert.True(new CMDHelper().CMDWarperWithLock(() => {
                lockedDuringCall = !otherThreadGetsLock();
                return "read";
            }, out model));

            Assert.True(lockedDuringCall);
            Assert.Equal("read", model);
            Assert.True(otherThreadGetsLock());

            // While another thread holds the lock past the timeout, nothing runs.
            bool ran = false;
            // Holds the lock for 500 ms; the loop below waits until the probe fails, meaning the
            // holder really has the lock.
            var holder = new Thread(() => {
                lock (CMDHelper._SyncRoot)
                    Thread.Sleep(500);
            });
            holder.Start();
            while (otherThreadGetsLock())
                Thread.Yield();
            // With only a 50 ms wait the call gives up, returns false and never runs the action.
            Assert.False(new CMDHelper().CMDWarperWithLock(() => { ran = true; }, 50));
            Assert.False(ran);
            holder.Join();
        }

        [Fact]
        public void ValueConvert_ToByte_MapsEachFuelTypeAndRejectsOthers() {
            var convert = new ValueConvert();

            // Gas is 0x01 and Petrol 0x00; an undefined value such as 7 throws.
            Assert.Equal(0x01, convert.ToByte(FuelTypes.Gas));
            Assert.Equal(0x00, convert.ToByte(FuelTypes.Petrol));
            Assert.Throws<ArgumentException>(() => convert.ToByte((FuelTypes)7));
        }
    }
}
