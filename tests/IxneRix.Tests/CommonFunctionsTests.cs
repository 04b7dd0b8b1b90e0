using System;
using System.Reflection;
using Xunit;

namespace IxneRix.Tests
{
    public class CommonFunctionsTests
    {
        // CommonFunctions is internal, and under Mono a friend assembly cannot reach it: Mono aborts
        // while reading the app's attributes (ThemeInfo needs PresentationFramework). So it is
        // called by reflection.
        private static readonly Type m_type = typeof(DataManager).Assembly.GetType("IxneRix.CommonFunctions", true);
        private static readonly string m_key = (string)m_type.GetField("ENCRYPT_KEY").GetValue(null);

        private static string Call(string method, string text, string key)
        {
            return (string)m_type.GetMethod(method, BindingFlags.Public | BindingFlags.Static).Invoke(null, new object[] { text, key });
        }

        [Fact]
        public void EncryptedTextDecryptsWithTheSameKeyOnly()
        {
            string secret = Call("Encrypt", "Meet at 9, café", m_key);

            Assert.NotEqual("Meet at 9, café", secret);
            Assert.Equal("Meet at 9, café", Call("Decrypt", secret, m_key));
            Assert.Equal(secret, Call("Decrypt", secret, "OTHERKEY"));
        }
    }
}
