/*
 * Shared constants; 316 equals UnPackNode's packed field sizes: 8+8+280+4+8+8.
 */
using System.Text;

namespace UnPack
{
    public class UnPackNodeFactory
    {
        public static int   BaseHeadSize    = 316;
        public static string Signature     = "##abc##";
        public static Encoding Encode       = Encoding.GetEncoding("gb2312");
    }
}
