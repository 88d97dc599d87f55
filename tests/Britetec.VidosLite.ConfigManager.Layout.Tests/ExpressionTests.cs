using System.Collections.Generic;
using Britetec.VidosLite.ConfigManager.DynLayout;
using Xunit;

namespace Britetec.VidosLite.ConfigManager.Layout.Tests
{
    public class ExpressionTests
    {
        /// <summary>Placeholder values as DynLayoutTools gives them ("True"/"False" mapped to 1/0 by the provider).</summary>
        private class Values : IFastExpressionProvider
        {
            public readonly Dictionary<string, string> Constants = new Dictionary<string, string>();
            public readonly List<string> Functions = new List<string>();

            public string EvaluateConstant(string name)
            {
                string val;
                return Constants.TryGetValue(name, out val) ? val : "0";
            }

            public string EvaluateFunction(string name, string body)
            {
                Functions.Add(name + "(" + body + ")");
                return name == "fw_version_be" ? "1" : "0";
            }
        }

        [Theory]
        [InlineData("$iscamera && !$isencoder", "1")]
        [InlineData("$isencoder || $audioinput2", "0")]
        [InlineData("$streamcount >= 2 && ($isCamera)", "1")]
        [InlineData("!($iscamera)", "0")]
        [InlineData("$streamcount == 3", "1")]
        [InlineData("$DevCap.FireDetection && $ISCAMERA", "1")]
        public void ConditionDecidesByPlaceholderValues(string condition, string expected)
        {
            var values = new Values();
            values.Constants["iscamera"] = "1";
            values.Constants["isencoder"] = "0";
            values.Constants["streamcount"] = "3";
            values.Constants["DevCap.FireDetection"] = "1";

            Assert.Equal(expected, new FastExpression(values).EvaluateSecure(condition));
        }

        [Fact]
        public void FunctionsAndControlReferencesGoToTheProvider()
        {
            var values = new Values();
            values.Constants["cm::../Mode::Value"] = "2";

            Assert.Equal("1", new FastExpression(values).EvaluateSecure("fw_version_be(0x710) && cm::../Mode::Value == 2"));
            Assert.Equal(new[] { "fw_version_be(0x710)" }, values.Functions);
        }

        [Fact]
        public void UnreadableConditionGivesZero()
        {
            Assert.Equal("0", new FastExpression(new Values()).EvaluateSecure("$iscamera &&"));
            Assert.Equal("0", new FastExpression(new Values()).EvaluateSecure("($iscamera"));
        }
    }
}
