using System;
using System.IO;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Xunit;

namespace WinFormsApp1.Tests
{
    public class CoreTests : TestBase
    {
        [Fact]
        public void HexStringToBytesReadsTwoDigitsAByte()
        {
            Assert.Equal(new byte[] { 0x0A, 0xFF }, HexUtils.HexStringToBytes("0aff"));
        }

        [Fact]
        public void KeyStorageKeepsTheKeyBase64InKeyDat()
        {
            string file = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "WotOpt", "key.dat");
            KeyStorage.Save("ABCD1234");
            Assert.Equal("ABCD1234", Encoding.UTF8.GetString(Convert.FromBase64String(File.ReadAllText(file))));

            KeyStorage.Clear();
            Assert.False(File.Exists(file));

            File.WriteAllText(file, Convert.ToBase64String(Encoding.UTF8.GetBytes("WXYZ9876")));
            Assert.Equal("WXYZ9876", KeyStorage.Load());

            KeyStorage.Clear();
            File.WriteAllText(file, "not base64!");
            Assert.Null(KeyStorage.Load());
        }

        [Fact]
        public async Task ApiClientParsesEveryStatusButNotABodyThatIsNotJson()
        {
            Answers["/refused"] = (403, "{\"code\":403,\"errorKey\":\"LicenseUnknown\"}");
            Answers["/garbled"] = (200, "<html>");
            ApiResponse refused = await ApiClient.GetAsync($"{ApiClient.BaseUrl}/refused", CancellationToken.None);

            Assert.Equal(403, refused.Code);
            Assert.Equal("LicenseUnknown", refused.ErrorKey);
            Assert.Null(await ApiClient.GetAsync($"{ApiClient.BaseUrl}/garbled", CancellationToken.None));
        }
    }
}
