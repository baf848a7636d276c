using System;
using System.ComponentModel;
using System.Configuration.Install;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.ServiceProcess;
using System.Threading;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace LanbeLia.Tests
{
    public class BookingServiceTests
    {
        // The newer order comes first, so the time reported must be the newest, not the last.
        const string Orders = "{orders:{data1:["
            + "['O-1','A1','N1','7','Harbour','Ann','2026-12-13 10:20:00','1','12.50','13.60','Card','No onions','555-0101','Online'],"
            + "['O-2','A2','N2','8','Harbour','Bo','2026-12-13 10:15:00','0','5.00','5.00','Cash','','555-0102','Phone']],"
            + "data2:[['O-1','Chicken Rice','1.0','8.50',''],['O-1','Milk Tea','2','2.00','Less sugar'],['O-2','Soup','1','5.00','']],"
            + "data3:[['O-1','13.60','Card','2026-12-13 10:21','Approved']]}}";

        const string Appointments = "{appointments:{data1:["
            + "['A-1','P1','Harbour','Ben','2026-12-14 18:30:00','2026-12-13 09:30:00','1','2026-12-14 20:00:00','Online','4','Window seat','555-0202'],"
            + "['A-2','P2','Harbour','Cy','2026-12-15 12:00:00','2026-12-13 09:00:00','0','2026-12-15 13:00:00','Phone','2','','555-0203']],"
            + "data2:[['A-1','Hot Pot Set','2','Chef Li']],data3:[['A-1','20.00','Card','2026-12-13 09:31','Deposit']]}}";

        /// <summary>
        /// TodaysLog builds up across every Rig started that day, so cutting at the last start line
        /// keeps only this run. If the line is missing, LastIndexOf gives -1 and Substring throws.
        /// </summary>
        static string LogSinceStart()
        {
            string log = File.ReadAllText(Rig.TodaysLog);
            return log.Substring(log.LastIndexOf("Booking service started.", StringComparison.Ordinal));
        }

        [Fact]
        public void PrintsNewOrdersOnceAndReportsTheNewest()
        {
            using (Rig rig = new Rig(Orders))
            {
                var receipts = rig.Receipts(2);
                Assert.Equal(2, receipts.Count);
                // Rig decodes with a UTF8Encoding that keeps any byte order mark as text, so a BOM
                // sent by the printer path would show up as the first character.
                Assert.NotEqual('\uFEFF', receipts[0][0]);
                // Order row O-1 has number '7', source 'Online' and status '1'. These are expected
                // as "007-Online" and "Paid", while O-2, with status '0', prints "Pending".
                // Quantity '1.0' is expected to print as "x 1".
                foreach (string line in new[] { "007-Online", "$12.50      Paid", "Note:", "1. Chicken Rice", "$8.50 x 1", "2. Milk Tea", "$2.00 x 2", "  Less sugar", "1. Card $13.60  2026-12-13 10:21", "Status: Approved" })
                    Assert.Contains(line, receipts[0]);
                Assert.Contains("008-Phone", receipts[1]);
                Assert.Contains("Pending", receipts[1]);
                Assert.DoesNotContain("Note:", receipts[1]);
                Assert.Equal("2026-12-13 10:20:00", rig.BizApi.Reported["1001/orders"]);

                Assert.Equal(2, rig.Receipts(3, 3).Count);
            }
        }

        [Fact]
        public void PrintsNewAppointmentsOnceAndReportsTheNewest()
        {
            using (Rig rig = new Rig(Appointments))
            {
                var receipts = rig.Receipts(2);
                Assert.Equal(2, receipts.Count);
                // The appointment time 2026-12-14 18:30:00 is expected as "12/14/26 06:30 PM".
                foreach (string line in new[] { "Online Appointement", "Phone: 555-0202", "Appt Time: 12/14/26 06:30 PM", "  Window seat", "1. Hot Pot Set", "   x2", "Chef Li", "1. Card 20.00", "Deposit" })
                    Assert.Contains(line, receipts[0]);
                Assert.Contains("Phone Appointement", receipts[1]);
                Assert.DoesNotContain("Note:", receipts[1]);
                Assert.Equal("2026-12-13 09:30:00", rig.BizApi.Reported["1001/appointments"]);

                Assert.Equal(2, rig.Receipts(3, 3).Count);
            }
        }

        [Theory]
        [InlineData(Orders, "order", "1001/orders")]
        [InlineData(Appointments, "appointment", "1001/appointments")]
        public void AReportThatFailsOncePrintsAgainAndReportsOnTheNextTick(string branch, string kind, string reported)
        {
            using (Rig rig = new Rig(branch))
            {
                string data = File.ReadAllText(rig.DataFile);
                // From the first receipt on, the stand-in can't read its data, so the report fails.
                rig.Printed = count => { if (count == 1) File.WriteAllText(rig.DataFile, "{"); };
                for (int i = 0; i < 50 && !LogSinceStart().Contains("Update " + kind + " failed"); i++) Thread.Sleep(100);
                // The key stays absent from Reported, so after the restore the next query returns
                // both rows again.
                File.WriteAllText(rig.DataFile, data);

                // That makes four receipts: two before the failed report and the same two again.
                Assert.Equal(4, rig.Receipts(4).Count);
                Assert.True(rig.BizApi.Reported.ContainsKey(reported));
            }
        }

        [Fact]
        public void WrongAuthCodePrintsNothingAndLogsTheError()
        {
            using (Rig rig = new Rig(Orders, authCode: "wrong"))
            {
                Assert.Empty(rig.Receipts(1, 3));
                Assert.Contains("ERROR: Invalid branch id or auth code", File.ReadAllText(Rig.TodaysLog));
            }
        }

        [Fact]
        public void ReceiptRules()
        {
            // The 40 ASCII characters fill 40 columns, and the 20 wide characters fill 40 columns
            // at two each.
            string ascii = new string('a', 40), wide = new string('字', 20);
            // The order note is column 11 and the item note is column 4 of data2. data3 is left as
            // Rig's default empty array.
            using (Rig rig = new Rig("{orders:{data1:[['O-1','A1','N1','7','Harbour','Ann','2026-12-13 10:20:00','1','12.50','13.60','Card','" + ascii + "','555','Online']],"
                + "data2:[['O-1','Soup','1','5.00','" + wide + "']]}}"))
            {
                // Single throws unless exactly one receipt arrived. Trimming '\r' lets the
                // assertions work with both CRLF and LF endings.
                string[] lines = rig.Receipts(1).Single().Split('\n').Select(line => line.TrimEnd('\r')).ToArray();
                // A note wraps at lineSize (32) columns, a wide character taking two.
                Assert.Contains("  " + new string('a', 30), lines);
                Assert.Contains(new string('a', 10), lines);
                Assert.Contains("  " + new string('字', 15), lines);
                Assert.Contains(new string('字', 5), lines);
                Assert.Contains("     Supported by RalraBex", lines);
            }
        }

        [Fact]
        public void PrintsOnTheDefaultSystemPrinterWhenIpAddressIsEmpty()
        {
            // With ipAddress empty, receipts are expected as PDF files in this folder under the
            // user profile.
            string pdfs = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "PDF");
            // Backing off one second keeps files written in this run despite coarse timestamps,
            // while older PDFs are filtered out.
            DateTime start = DateTime.Now.AddSeconds(-1);
            using (new Rig(Orders, ipAddress: ""))
            {
                string text = "";
                // The loop polls for up to 30 s (300 × 100 ms), re-reading every recent PDF on
                // each pass until both orders appear.
                for (int i = 0; i < 300 && !text.Contains("008-Phone"); i++, Thread.Sleep(100))
                    if (Directory.Exists(pdfs))
                        text = string.Join("\n", Directory.GetFiles(pdfs, "*.pdf").Where(pdf => File.GetLastWriteTime(pdf) >= start).Select(PdfToText));
                Assert.Contains("007-Online", text);
                Assert.Contains("1. Chicken Rice", text);
                Assert.Contains("008-Phone", text);
            }
        }

        static string PdfToText(string pdf)
        {
            // The "-" argument makes pdftotext write to standard output, and "-layout" keeps the
            // receipt's columns. The tool must be on PATH.
            using (Process process = Process.Start(new ProcessStartInfo("pdftotext", "-layout \"" + pdf + "\" -") { UseShellExecute = false, RedirectStandardOutput = true }))
                return process.StandardOutput.ReadToEnd();
        }

        [Fact]
        public void StartKeepsTheThreeNewestOldLogs()
        {
            string logs = Path.Combine(Rig.Dir, "Logs");
            if (Directory.Exists(logs)) Directory.Delete(logs, true);
            Directory.CreateDirectory(logs);
            // This creates six old logs dated the 1st to the 6th, written newest first so creation
            // order does not match date order.
            for (int day = 6; day >= 1; day--)
                File.WriteAllText(Path.Combine(logs, "Log_2020_01_0" + day + ".txt"), "old");

            using (new Rig("{}"))
            {
                // Because the yyyy_MM_dd names sort by date, ordering by name gives the 4th, 5th
                // and 6th plus today's log.
                Assert.Equal(new[] { "Log_2020_01_04.txt", "Log_2020_01_05.txt", "Log_2020_01_06.txt", Path.GetFileName(Rig.TodaysLog) },
                    Directory.GetFiles(logs).Select(Path.GetFileName).OrderBy(name => name));
                Assert.Contains("Booking service started.", File.ReadAllText(Rig.TodaysLog));
            }
        }

        [Fact]
        public void StartFailsAndLogsWhyWhenIntervalIsNotANumber()
        {
            // When service start throws, Rig's constructor disposes itself and rethrows, so
            // Dispose here never runs. Parsing "ten" as the interval gives a FormatException.
            Exception thrown = Record.Exception(() => new Rig("{}", interval: "ten").Dispose());
            Assert.IsType<FormatException>(thrown);
            Assert.Contains(thrown.Message, File.ReadAllText(Rig.TodaysLog));
        }

        [Fact]
        public void NoTickAfterStop()
        {
            using (Rig rig = new Rig("{}"))
            {
                // The test waits up to 5 s for one complete tick so that Stop does not cut into a
                // tick in progress.
                for (int i = 0; i < 50 && !File.ReadAllText(Rig.TodaysLog).Contains("Finished fetching data..."); i++) Thread.Sleep(100);
                rig.Stop();
                // Any timer still running would have 2.5 s to log another tick.
                Thread.Sleep(2500);
                string log = File.ReadAllText(Rig.TodaysLog);
                // Cutting at the last stop line checks only what was logged after this Stop.
                string afterStop = log.Substring(log.LastIndexOf("Booking service stopped.", StringComparison.Ordinal));
                Assert.DoesNotContain("Start fetching data...", afterStop);
            }
        }

        [Fact]
        public void InstallerRegistersBookingServiceStartingAutomatically()
        {
            // As installutil finds them; Mono's AssemblyInstaller finds none.
            var services = typeof(BookingService).Assembly.GetTypes()
                .Where(type => type.GetCustomAttributes(typeof(RunInstallerAttribute), false).Cast<RunInstallerAttribute>().Any(found => found.RunInstaller))
                .SelectMany(type => ((Installer)Activator.CreateInstance(type)).Installers.Cast<Installer>()).ToList();
            // Single fails if the installers hold no ServiceInstaller or more than one.
            ServiceInstaller service = services.OfType<ServiceInstaller>().Single();
            // The installed name must equal the name the service reports itself.
            Assert.Equal(new BookingService().ServiceName, service.ServiceName);
            Assert.Equal(ServiceStartMode.Automatic, service.StartType);
            Assert.Equal(ServiceAccount.LocalSystem, services.OfType<ServiceProcessInstaller>().Single().Account);
        }
    }
}
