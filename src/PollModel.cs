/*
 * Polls a GPIB device for its mainframe model name and prints the first recognized name to
 * standard output. Each attempt opens the port, clears it, waits the given delay, sends an
 * identification query and offers the reply to each model parser in turn. Bus errors are retried
 * at a fixed interval until a grace period from the first attempt runs out, and then the last bus
 * error is thrown. After the first failure, a background delegate reads standard input and sets a
 * shared volatile flag, which the loop checks between steps so that it stops quietly.
 */
using System;
using System.Threading;

using Agilent.B1500.Instrumentation.Models.Generic.Intrinsics;
using Agilent.B1500.Instrumentation.Bus;
using Agilent.B1500.Instrumentation.Bus.ServiceInterface;

namespace Agilent.B1500.Instrumentation.Configuration.Utilities
{
    public class PollModel
    {
        /// <summary>
        /// Thrown only to unwind the polling loop when a stop is requested; Poll catches it and
        /// returns with no output.
        /// </summary>
        private class BreakException : ApplicationException
        {
            internal BreakException() : base()
            {
            }
        }

        /// <summary>
        /// Poll for the model name of the instrument connected to the specified device address.
        /// </summary>
        /// <param name="args">
        /// "interface-name" for GPIB port. The default is "GPIB0".
        /// pad (0-30) for target GPIB device address
        /// delay (seconds) for waiting time after the I/O port is opened. It should be same or more than the GPIB T6 time.
        /// interval (seconds) for polling interval after I/O error occurs
        /// grace (seconds) for polling time after I/O error occurs. It should be larger or equal to the power up period.
        /// </param>
        [MTAThread]
        private static int Main(string[] args)
        {
            // Arguments are positional, so a later one can be given only when all earlier ones are
            // given too.
            string name = args.Length > 0 ? args[0] : "GPIB0";
            int pad = args.Length > 1 ? int.Parse(args[1]) : 17;
            TimeSpan delay = TimeSpan.FromSeconds(args.Length > 2 ? int.Parse(args[2]) : 0);
            TimeSpan interval = TimeSpan.FromSeconds(args.Length > 3 ? int.Parse(args[3]) : 1);
            TimeSpan grace = TimeSpan.FromSeconds(args.Length > 4 ? int.Parse(args[4]) : 600);
            try
            {
                Poll(name, pad, delay, interval, grace);
            }
            catch (Exception e)
            {
                // Any failure, such as the rethrown bus error or an unrecognized reply, exits with
                // -1, while a stop request exits with 0.
                Console.Error.WriteLine(e.Message);
                return -1;
            }
            return 0;
        }

        private static void Poll(string interfaceName, int deviceAddress, TimeSpan delay, TimeSpan interval, TimeSpan grace)
        {
            GenericException last = null;
            // Time spent inside failed attempts also counts against the grace period.
            DateTime start = DateTime.Now;
            while (DateTime.Now - start < grace)
            {
                try
                {
                    // Checks before opening, before clearing and after the delay let a stop
                    // request take effect at the next step boundary.
                    AssertNoBreak();
                    IDeviceIO io = CreateDeviceIO(interfaceName, deviceAddress);
                    try
                    {
                        AssertNoBreak();
                        io.Clear();
                        Thread.Sleep(delay);
                        AssertNoBreak();
                        Console.Out.WriteLine(QueryModel(io));
                        Console.Out.Flush();
                        return;
                    }
                    finally
                    {
                        // Runs on every exit from the attempt, including a stop request thrown
                        // after the port is opened.
                        io.Close();
                    }
                }
                catch (BreakException)
                {
                    return;
                }
                catch (GenericException e)
                {
                    // Only bus errors are retried; other exceptions, such as NotSupportedException
                    // from QueryModel, leave Poll at once.
                    last = e;
                }
                // Standard input is read only after a failed attempt, so a first-try success never
                // consumes input.
                SecureBreaker();
                Thread.Sleep(interval);
            }
            // With a zero or negative grace the loop never runs, so a generic error naming the
            // interface and address is thrown.
            throw last != null ? last : new GpibGenericException(interfaceName, deviceAddress, "Unknown");
        }

        /// <summary>
        /// Written by the watcher thread and read by the polling thread; broken marks that the
        /// watcher is already started, so it starts at most once.
        /// </summary>
        static volatile bool breaking = false;
        static IAsyncResult broken = null;

        private static void AssertNoBreak()
        {
            if (breaking)
            {
                throw new BreakException();
            }
        }

        private delegate void Breaker();

        private static void SecureBreaker()
        {
            if (broken == null)
            {
                // Runs BreakOnStdIn asynchronously; the empty callback overload only fills the
                // AsyncCallback slot.
                broken = new Breaker(BreakOnStdIn).BeginInvoke(new AsyncCallback(BreakOnStdIn), null);
            }
        }

        private static void BreakOnStdIn()
        {
            // Returns on a character or at end of input, and either outcome requests a stop.
            Console.In.Read();
            breaking = true;
        }

        private static void BreakOnStdIn(IAsyncResult ar)
        {
        }

        private delegate string Parser(string[] response);
        /// <summary>
        /// Tried in this order, and the first non-null result wins.
        /// </summary>
        private static Parser[] parsers = {
            new Parser(ParseAsAgB1500A),
            new Parser(ParseAsAg415xC)
        };

        private static IDeviceIO CreateDeviceIO(string interfaceName, int deviceAddress)
        {
            return CreateGpibSiclWrapper(interfaceName, deviceAddress);
        }

        private static GpibSiclWrapper CreateGpibSiclWrapper(string interfaceName, int deviceAddress)
        {
            string siclAddress = new GpibInterface(interfaceName).RetrieveSiclName();
            // Falls back to the given interface name when no SICL name is found.
            return new GpibSiclWrapper(siclAddress == null ? interfaceName : siclAddress, deviceAddress);
        }

        private static string QueryModel(IDeviceIO io)
        {
            io.Write(new IdnQ488_2().ToCommandString());
            io.ListSeparator = ",";
            string[] response = io.ReadListAsStringArray();
            for (int i = 0; i < parsers.Length; i++)
            {
                string model = parsers[i](response);
                if (model != null)
                {
                    return model;
                }
            }
            // No parser accepted the reply, so the fields are joined again with commas to show the
            // raw reply.
            throw new NotSupportedException(string.Join(io.ListSeparator, response));
        }

        private static string ParseAsAgB1500A(string[] response)
        {
            try
            {
                // Any parse or validation exception becomes null, so the next parser can still be
                // tried.
                string modelName = Agilent.B1500.Instrumentation.Models.AgB1500A.Intrinsics.IdnQR.Parse(response).Model;
                return new Agilent.B1500.Instrumentation.Models.AgB1500A.Intrinsics.MainFrameModelName(modelName).Validate() ? modelName : null;
            }
            catch
            {
                return null;
            }
        }

        private static string ParseAsAg415xC(string[] response)
        {
            try
            {
                string modelName = Agilent.B1500.Instrumentation.Models.Ag415xC.Intrinsics.IdnQR.Parse(response).Model;
                return new Agilent.B1500.Instrumentation.Models.Ag415xC.Intrinsics.MainFrameModelName(modelName).Validate() ? modelName : null;
            }
            catch
            {
                return null;
            }
        }
    }
}
