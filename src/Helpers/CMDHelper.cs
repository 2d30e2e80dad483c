/*
 * Runs device command delegates so that timeout and read-error exceptions go to optional handler
 * callbacks instead of reaching the caller. The locking variants first take a single static lock
 * and give up after a wait, so only one locked command runs at a time. The plain variants run the
 * delegate directly and write any other exception's message to the console, while the locking
 * variants discard it. Dispose only clears the two handlers.
 */
using System;
using D07.Models.Enums;
using SerialPortsUtils.Exceptions;
using System.Threading;

namespace D07.Client.Helpers
{
    public class CMDHelper:IDisposable
    {
        /// <summary>
        /// Static, so every CMDHelper instance shares it: locked commands from two different helper
        /// objects still wait for each other.
        /// </summary>
        public static readonly object _SyncRoot = new object();

        /// <summary>
        /// Returns true only when func completed; false when the lock is not had within
        /// lockTimeOut. On timeout or read-error the matching handler runs, any other exception is
        /// swallowed, and model stays null.
        /// </summary>
        public bool CMDWarperWithLock<T>(Func<T> func, out T model, int lockTimeOut = 1000) where T : class {
            bool IsLocked = false;
            // An out parameter must be set on every path, including the catch blocks, so model is
            // set to null before anything can throw.
            model = default(T);
            try {
                // func runs only once the lock is taken; when TryEnter times out it does not run
                // and false is returned.
                IsLocked = Monitor.TryEnter(_SyncRoot, lockTimeOut);
                if (IsLocked == false)
                    return false;
                model = func();
                return true;
            }
            catch (TimeoutException ex) {
                if (TimeOutHandler != null)
                    TimeOutHandler(ex);
            }
            catch (ReadErrorDataException ex) {
                if (ReadErrorDataHandler != null)
                    ReadErrorDataHandler(ex);
            }
            catch (Exception) {
            }
            finally {
                // Monitor.Exit throws SynchronizationLockException when the thread does not own
                // the lock, so the lock is released only when TryEnter succeeded.
                if (IsLocked)
                    System.Threading.Monitor.Exit(_SyncRoot);
            }
            return false;
        }

        /// <summary>
        /// Works like the generic overload for delegates with no result: true only when func
        /// finished inside the lock; false on lock timeout or on any exception.
        /// </summary>
        public bool CMDWarperWithLock(Action func, int lockTimeOut = 1000) {
            bool IsLocked = false;
            try {
                IsLocked = Monitor.TryEnter(_SyncRoot, lockTimeOut);
                if (IsLocked == false)
                    return false;
                func();
                return true;
            }
            catch (TimeoutException ex) {
                if (TimeOutHandler != null)
                    TimeOutHandler(ex);
            }
            catch (ReadErrorDataException ex) {
                if (ReadErrorDataHandler != null)
                    ReadErrorDataHandler(ex);
            }
            catch (Exception) {
            }
            finally {
                if (IsLocked)
                    System.Threading.Monitor.Exit(_SyncRoot);
            }
            return false;
        }

        /// <summary>
        /// Takes no lock, so calls here can overlap with locked commands. The result is false and
        /// model stays default(T) when func throws; exceptions other than the two handled types
        /// only have their message written to the console.
        /// </summary>
        public bool CMDWarper<T>(Func<T> func, out T model) {
            bool r = false;
            model = default(T);
            try {
                model = func();
                r = true;
            }
            catch (TimeoutException ex) {
                if (TimeOutHandler != null)
                    TimeOutHandler(ex);
            }
            catch (ReadErrorDataException ex) {
                if (ReadErrorDataHandler != null)
                    ReadErrorDataHandler(ex);
            }
            catch (Exception ex) {
                Console.WriteLine(ex.Message);
            }
            return r;
        }

        /// <summary>
        /// Returns nothing, so the caller cannot tell whether func finished or an exception was
        /// caught.
        /// </summary>
        public void CMDWarper(Action func) {
            try {
                func();
            }
            catch (TimeoutException ex) {
                if (TimeOutHandler != null)
                    TimeOutHandler(ex);
            }
            catch (ReadErrorDataException ex) {
                if (ReadErrorDataHandler != null)
                    ReadErrorDataHandler(ex);
            }
            catch (Exception ex) {
                Console.WriteLine(ex.Message);
            }

        }

        /// <summary>
        /// Called on the thread that ran the command, from inside the catch block. While it is
        /// null, timeouts are dropped without any notice.
        /// </summary>
        public Action<TimeoutException> TimeOutHandler { get; set; }
 
        public Action<ReadErrorDataException> ReadErrorDataHandler { get; set; }

        /// <summary>
        /// After Dispose, timeout and read-error exceptions are still caught but no longer reported
        /// to anyone.
        /// </summary>
        public void Dispose() {
            TimeOutHandler = null;
            ReadErrorDataHandler = null;
        }
    }
}
