/*
 * Checks the trace listener's output format by writing two strings and two byte arrays to a temp
 * file, then comparing the lines it wrote.
 */
using System.IO;
using Xunit;

namespace Escort.UpdateTool
{
    public class CustomTraceListenerTests
    {
        [Fact]
        public void DigitCategorySetsIndentAndOtherCategoriesArePrefixed()
        {
            string file = Path.GetTempFileName();
            byte[] arBydata = new byte[] { 0x0A, 0xFF };

            using (CustomTraceListener listener = new CustomTraceListener(file))
            {
                listener.WriteLine("deep", "2");
                listener.WriteLine((object)arBydata, "0");
                listener.WriteLine("text", "rx");
                listener.WriteLine((object)arBydata, "rx");
            }

            // Category "2" gives eight spaces of indent, and "0" gives none. Other categories get
            // a "name: " prefix. Bytes become lowercase hex pairs, each followed by a space.
            Assert.Equal(new string[] { "        deep", "0a ff ", "rx: text", "rx: 0a ff " }, File.ReadAllLines(file));
        }
    }
}
