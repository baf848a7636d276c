/*
 * Formats an order or appointment as fixed-width receipt text and sends it to a printer chosen
 * from the config file. PrintOrder and PrintAppointment each read lineSize, build lines in a
 * StringBuilder with TextCenter for centring and SBAppendLines for wrapping, and pass the text to
 * Print. Print sends the text to a network printer when ipAddress is set and otherwise to a
 * Windows printer. Wrapping measures width with ComputeLen and cuts pieces with SubStr. Exceptions
 * from parsing or printing propagate to BookingService, which stops that batch.
 */
using System;
using System.Linq;
using System.Text;
using System.Drawing;
using System.Drawing.Printing;
using System.Net.Sockets;
using System.IO;
using LanbeLia.Entity;

namespace LanbeLia.Tools
{
    class PrintTool
    {

        public void PrintOrder(OrderEntity order) 
        {
            try
            {
                // Read on every receipt, so an edited lineSize applies to the next print; a
                // missing value makes int.Parse throw.
                int lineSize = int.Parse(ConfigTool.Read("printer", "lineSize"));

                StringBuilder sb = new StringBuilder();

                sb.AppendLine(TextCenter(order.BranchName, lineSize));
                sb.AppendLine(order.DailyNumber.PadLeft(3, '0') + "-" + order.Source);
                sb.AppendLine(order.CustomerName);
                sb.AppendLine("Phone: " + order.Phone);

                // The right-hand column is 10 wide. With lineSize 32, the price is right-aligned
                // in 22 columns and "Paid" in the last 10.
                int paddingSize = 10;

                // PadLeft leaves strings that are already longer unchanged, so a long price pushes
                // the line past lineSize.
                sb.AppendLine(("$"+order.Price).PadLeft(lineSize - paddingSize) + ("1".Equals(order.IsPaid) ? "Paid" : "Pending").PadLeft(paddingSize));
                sb.AppendLine(("Total: $"+order.TotalPrice).PadLeft(lineSize - paddingSize) + (order.PaymentMethod).PadLeft(paddingSize));

                if (!String.IsNullOrEmpty(order.Note))
                {
                    sb.AppendLine("Note:");
                    // The two-space indent counts toward the wrap width.
                    SBAppendLines(sb, lineSize, "  " + order.Note);
                }

                sb.AppendLine();
                sb.AppendLine(TextCenter(" Items ", lineSize, '-'));

                for (int i = 0; i < order.Items.Count; i++)
                {
                    SBAppendLines(sb, lineSize, (i+1)+". " + order.Items[i].Name);

                    var price = "$"+order.Items[i].Price;
                    // Quantity is parsed as a double and truncated, so "2.0" prints as 2 and "1.9"
                    // as 1; Double.Parse follows the current culture.
                    var quantity = " x " + ((int)(Double.Parse(order.Items[i].Quantity)));
                    sb.AppendLine((price + quantity).PadLeft(lineSize));

                    if (!String.IsNullOrEmpty(order.Items[i].Note))
                    {
                        sb.AppendLine("Note:");
                        SBAppendLines(sb, lineSize, "  " + order.Items[i].Note);
                    }
                }

                sb.AppendLine();
                sb.AppendLine(TextCenter(" Payments ", lineSize, '-'));

                for (int i = 0; i < order.PaymentHistories.Count; i++)
                {
                    var paymentLine = (i + 1) + ". " + order.PaymentHistories[i].Method + " $" + order.PaymentHistories[i].Amount;
                    int prefixLength = paymentLine.Length;
                    // Right-aligns the time to the line end. If the prefix is longer than
                    // lineSize, the width is negative and PadLeft throws
                    // ArgumentOutOfRangeException.
                    paymentLine += order.PaymentHistories[i].CreateTime.PadLeft(lineSize - prefixLength);
                    sb.AppendLine(paymentLine);
                    sb.AppendLine(("Status: " + order.PaymentHistories[i].Status).PadLeft(lineSize));
                }

                sb.AppendLine();
                // Reprints the server time as a two-digit date and a 12-hour clock with the
                // culture's AM/PM designator.
                sb.AppendLine("Create: " + DateTime.Parse(order.CreateTime).ToString("MM/dd/yy hh:mm tt"));

                string supportStr = "Supported by RalraBex";
                // Centres by padding on the left only, to about half the line plus half the text.
                // With lineSize 32 the width is 26: five spaces, then the text.
                sb.AppendLine(supportStr.PadLeft(lineSize / 2 + supportStr.Length / 2));

                Print(sb.ToString());
            }
            catch (Exception)
            {
                throw;
            }
        }

        public void PrintAppointment(ApptEntity appt) 
        {
            try
            {
                int lineSize = int.Parse(ConfigTool.Read("printer", "lineSize"));

                StringBuilder sb = new StringBuilder();

                sb.AppendLine(TextCenter(appt.BranchName, lineSize));
                // Right-aligns the source label within lineSize.
                sb.AppendLine((appt.ApptSource + " Appointement").PadLeft(lineSize));
                sb.AppendLine(appt.CustomerName);
                sb.AppendLine("Phone: " + appt.CustomerPhone);
                sb.AppendLine("Appt Time: " + DateTime.Parse(appt.ApptStartTime).ToString("MM/dd/yy hh:mm tt"));

                if (!String.IsNullOrEmpty(appt.Note))
                {
                    sb.AppendLine("Note:");
                    SBAppendLines(sb, lineSize, "  " + appt.Note);
                }

                sb.AppendLine();
                sb.AppendLine(TextCenter(" Items ", lineSize, '-'));

                for (int i = 0; i < appt.Items.Count; i++)
                {
                    sb.AppendLine((i + 1) + ". " + appt.Items[i].Name);

                    var quantity = "   x" + ((int)(Double.Parse(appt.Items[i].Quantity)));
                    var requiredStuff = appt.Items[i].RequiredStuff;

                    // Math.Max keeps the pad width at zero or more, so a long quantity does not
                    // make PadLeft throw.
                    sb.AppendLine(quantity + requiredStuff.PadLeft(Math.Max(0, lineSize - quantity.Length)));
                }

                sb.AppendLine();
                sb.AppendLine(TextCenter(" Payments ", lineSize, '-'));

                for (int i = 0; i < appt.PaymentHistories.Count; i++)
                {
                    // Each appointment payment takes three unaligned lines, unlike the aligned
                    // two-line layout for orders.
                    sb.AppendLine((i + 1) + ". " + appt.PaymentHistories[i].Method + " " + appt.PaymentHistories[i].Amount);
                    sb.AppendLine(appt.PaymentHistories[i].CreateTime);
                    sb.AppendLine(appt.PaymentHistories[i].Status);
                }

                sb.AppendLine();
                sb.AppendLine("Create: " + DateTime.Parse(appt.CreateTime).ToString("MM/dd/yy hh:mm tt"));

                string supportStr = "Supported by RalraBex";
                sb.AppendLine(supportStr.PadLeft(lineSize / 2 + supportStr.Length / 2));

                Print(sb.ToString());
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// An empty ipAddress selects a Windows printer: printerName from config, or the default
        /// printer from a new PrinterSettings when that is empty too. Otherwise the port is parsed
        /// with Int32.Parse and the text is sent over TCP.
        /// </summary>
        private void Print(string str)
        {
            try
            {
                if (String.IsNullOrEmpty(ConfigTool.Read("printer", "ipAddress")))
                {
                    string printerName = ConfigTool.Read("printer", "printerName");
                    if(String.IsNullOrEmpty(printerName))
                        printerName = new PrinterSettings().PrinterName;

                    PrintToDefault(printerName, str);
                }
                else
                    PrintToNetwork(ConfigTool.Read("printer", "ipAddress"), Int32.Parse(ConfigTool.Read("printer", "port")), str);
            }
            catch (Exception)
            {
                throw;
            }
        }

        private void PrintToDefault(string printerName, string str) 
        {
           try
            {
                using (PrintDocument pd = new PrintDocument())
                {
                    // StandardPrintController prints without showing the progress dialog that the
                    // default controller displays.
                    pd.PrintController = new StandardPrintController();
                    pd.PrinterSettings.PrinterName = printerName;

                    //set the document to print it 
                   pd.PrintPage += delegate(object sender, PrintPageEventArgs args)
                   {
                       // HasMorePages is never set, so everything is drawn on one page and text
                       // below its edge is cut off. The font family and size are read from config
                       // each time a page is drawn.
                       using (Font font = new Font(ConfigTool.Read("printer", "fontFamily"), Int32.Parse(ConfigTool.Read("printer", "fontSize")), FontStyle.Regular))
                       using (SolidBrush brush = new SolidBrush(Color.Black))
                           args.Graphics.DrawString(str, font, brush, new Point(10, 0));
                   };
                   pd.Print();
                }
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Writes the receipt as UTF-8, with no byte order mark, straight to the socket; the printer
        /// receives plain text with no control codes.
        /// </summary>
        private void PrintToNetwork(string ipAddress, int port, string str) 
        {
            try
            {
                // Opens a new connection for each receipt and closes it after the text is flushed.
                using (var client = new System.Net.Sockets.TcpClient())
                {
                    client.Connect(ipAddress, port);
                    var writer = new System.IO.StreamWriter(client.GetStream(), new System.Text.UTF8Encoding(false));
                    writer.Write(str);
                    writer.Flush();
                    writer.Close();
                    client.Close();
                }
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Pads both sides with padChar up to lineSize; odd leftover space goes to the right. With
        /// "Items" in 20 columns: 7 left, 8 right. Text longer than lineSize is returned unchanged.
        /// </summary>
        private string TextCenter(string str, int lineSize, char padChar = ' ')
        {
            var result = str;

            int leftPadding = (lineSize - result.Length) / 2;

            // For " Items " in 20 columns, leftPadding is 6, so the text goes to width 13 and then
            // to 20.
            result = result.PadLeft(leftPadding + result.Length, padChar);
            result = result.PadRight(lineSize, padChar);

            return result;
        }

        /// <summary>
        /// Wraps text into lines of at most lineSize columns as measured by ComputeLen. With
        /// lineSize 10 and 25 plain characters, it appends lines of 10, 10 and 5.
        /// </summary>
        private void SBAppendLines(StringBuilder sb, int lineSize, string str)
        {
            var result = str;

            while (ComputeLen(result) > lineSize)
            {
                string temp = SubStr(result, lineSize);

                sb.AppendLine(temp);

                // Drops as many characters as SubStr returned and measures the rest again.
                result = result.Substring(temp.Length);
            }

            sb.AppendLine(result);
        }

        /// <summary>
        /// ASCIIEncoding turns each character it cannot encode into '?', byte 63, so such
        /// characters count as two columns and other bytes as one.
        /// </summary>
        private int ComputeLen(String inputString)
        {
            ASCIIEncoding code = new ASCIIEncoding();
            int columnCount = 0;
            byte[] array = code.GetBytes(inputString);
            for (int i = 0; i < array.Length; i++)
                if (array[i] == 63) columnCount += 2; else columnCount++;
            return columnCount;
        }

        /// <summary>
        /// Takes characters from the start while their width fits maxLen; a character below 256
        /// counts one and any other counts two. With maxLen 5 and "ab" followed by three two-column
        /// characters, widths run 1, 2, 4, then 6 &gt; 5, so it returns "ab" plus one wide
        /// character.
        /// </summary>
        private string SubStr(String str, int maxLen)
        {
            string result = "";
            int sum = 0;
            int curLen = 0;
            char[] arrayChar = str.ToCharArray();
            for (int i = 0; i < arrayChar.Length; i++)
            {
                if (arrayChar[i] < 256)
                    curLen = 1;
                else
                    curLen = 2;
                if (sum + curLen > maxLen)
                    return result;
                result += arrayChar[i].ToString();
                sum += curLen;
            }
            return result;
        }
    }
}
