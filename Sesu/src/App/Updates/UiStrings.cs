namespace App.Updates
{
    using System.CodeDom.Compiler;
    using System.Diagnostics;
    using System.Globalization;
    using System.Resources;
    [GeneratedCode("System.Resources.Tools.StronglyTypedResourceBuilder", "16.0.0.0"), DebuggerNonUserCode]
    public sealed class UiStrings
    {
        private static ResourceManager resourceManager;
        private static CultureInfo resourceCulture;

        internal UiStrings()
        {
        }

        public static ResourceManager GetResourceManager()
        {
            if (object.ReferenceEquals(UiStrings.resourceManager, null))
            {
                UiStrings.resourceManager = new ResourceManager("a.Resources", typeof(UiStrings).Assembly);
            }
            return UiStrings.resourceManager;
        }

        public static CultureInfo GetResourceCulture()
        {
            return UiStrings.resourceCulture;
        }

        public static void SetResourceCulture(CultureInfo value)
        {
            UiStrings.resourceCulture = value;
        }

        public static string LocalizedText001
        {
            get
            {
                return UiStrings.GetResourceManager().GetString("10.9.6.20", UiStrings.resourceCulture);
            }
        }

        public static string LocalizedText002
        {
            get
            {
                return UiStrings.GetResourceManager().GetString("10.9.6.21", UiStrings.resourceCulture);
            }
        }

        public static string LocalizedText003
        {
            get
            {
                return UiStrings.GetResourceManager().GetString("10.9.6.22", UiStrings.resourceCulture);
            }
        }

        public static string LocalizedText004
        {
            get
            {
                return UiStrings.GetResourceManager().GetString("10.9.6.23", UiStrings.resourceCulture);
            }
        }

        public static string LocalizedText005
        {
            get
            {
                return UiStrings.GetResourceManager().GetString("10.9.6.24", UiStrings.resourceCulture);
            }
        }

        public static string LocalizedText006()
        {
            return UiStrings.GetResourceManager().GetString("10.9.6.25", UiStrings.resourceCulture);
        }

        public static string LocalizedText007()
        {
            return UiStrings.GetResourceManager().GetString("10.9.6.26", UiStrings.resourceCulture);
        }

        public static string LocalizedText008()
        {
            return UiStrings.GetResourceManager().GetString("10.9.6.27", UiStrings.resourceCulture);
        }

        public static string LocalizedText009()
        {
            return UiStrings.GetResourceManager().GetString("10.9.6.28", UiStrings.resourceCulture);
        }

        public static string LocalizedText010()
        {
            return UiStrings.GetResourceManager().GetString("10.9.6.29", UiStrings.resourceCulture);
        }

        public static string LocalizedText011()
        {
            return UiStrings.GetResourceManager().GetString("10.9.6.30", UiStrings.resourceCulture);
        }

        public static string LocalizedText012()
        {
            return UiStrings.GetResourceManager().GetString("10.9.6.31", UiStrings.resourceCulture);
        }

        public static string LocalizedText013()
        {
            return UiStrings.GetResourceManager().GetString("10.9.6.32", UiStrings.resourceCulture);
        }

        public static string LocalizedText014()
        {
            return UiStrings.GetResourceManager().GetString("10.9.6.33", UiStrings.resourceCulture);
        }

        public static string LocalizedText015()
        {
            return UiStrings.GetResourceManager().GetString("10.9.6.34", UiStrings.resourceCulture);
        }

        public static string LocalizedText016()
        {
            return UiStrings.GetResourceManager().GetString("10.9.6.35", UiStrings.resourceCulture);
        }

        public static string LocalizedText017()
        {
            return UiStrings.GetResourceManager().GetString("10.9.6.36", UiStrings.resourceCulture);
        }

        public static string LocalizedText018()
        {
            return UiStrings.GetResourceManager().GetString("10.9.6.37", UiStrings.resourceCulture);
        }

        public static string LocalizedText019
        {
            get
            {
                return UiStrings.GetResourceManager().GetString("10.9.6.38", UiStrings.resourceCulture);
            }
        }

        public static string LocalizedText020()
        {
            return UiStrings.GetResourceManager().GetString("10.9.6.39", UiStrings.resourceCulture);
        }

        public static string LocalizedText021
        {
            get
            {
                return UiStrings.GetResourceManager().GetString("10.9.6.40", UiStrings.resourceCulture);
            }
        }

        public static string LocalizedText022()
        {
            return UiStrings.GetResourceManager().GetString("10.9.6.41", UiStrings.resourceCulture);
        }

        public static string LocalizedText023
        {
            get
            {
                return UiStrings.GetResourceManager().GetString("10.9.6.42", UiStrings.resourceCulture);
            }
        }

        public static string LocalizedText024()
        {
            return UiStrings.GetResourceManager().GetString("10.9.6.43", UiStrings.resourceCulture);
        }

        public static string LocalizedText025
        {
            get
            {
                return UiStrings.GetResourceManager().GetString("10.9.6.44", UiStrings.resourceCulture);
            }
        }

        public static string LocalizedText026()
        {
            return UiStrings.GetResourceManager().GetString("10.9.6.45", UiStrings.resourceCulture);
        }

        public static string LocalizedText027
        {
            get
            {
                return UiStrings.GetResourceManager().GetString("10.9.6.46", UiStrings.resourceCulture);
            }
        }

        public static string LocalizedText028
        {
            get
            {
                return UiStrings.GetResourceManager().GetString("10.9.6.47", UiStrings.resourceCulture);
            }
        }

        public static string LocalizedText029
        {
            get
            {
                return UiStrings.GetResourceManager().GetString("10.9.6.48", UiStrings.resourceCulture);
            }
        }

        public static string LocalizedText030
        {
            get
            {
                return UiStrings.GetResourceManager().GetString("10.9.6.49", UiStrings.resourceCulture);
            }
        }

        public static string LocalizedText031
        {
            get
            {
                return UiStrings.GetResourceManager().GetString("10.9.6.50", UiStrings.resourceCulture);
            }
        }

        public static string LocalizedText032
        {
            get
            {
                return UiStrings.GetResourceManager().GetString("10.9.6.51", UiStrings.resourceCulture);
            }
        }

        public static string LocalizedText033
        {
            get
            {
                return UiStrings.GetResourceManager().GetString("10.9.6.52", UiStrings.resourceCulture);
            }
        }

        public static string LocalizedText034
        {
            get
            {
                return UiStrings.GetResourceManager().GetString("10.9.6.53", UiStrings.resourceCulture);
            }
        }

        public static string LocalizedText035
        {
            get
            {
                return UiStrings.GetResourceManager().GetString("10.9.6.54", UiStrings.resourceCulture);
            }
        }

        public static string LocalizedText036
        {
            get
            {
                return UiStrings.GetResourceManager().GetString("10.9.6.55", UiStrings.resourceCulture);
            }
        }

        public static string LocalizedText037
        {
            get
            {
                return UiStrings.GetResourceManager().GetString("10.9.6.56", UiStrings.resourceCulture);
            }
        }

        public static string LocalizedText038
        {
            get
            {
                return UiStrings.GetResourceManager().GetString("10.9.6.57", UiStrings.resourceCulture);
            }
        }

        public static string LocalizedText039
        {
            get
            {
                return UiStrings.GetResourceManager().GetString("10.9.6.58", UiStrings.resourceCulture);
            }
        }

        public static string LocalizedText040
        {
            get
            {
                return UiStrings.GetResourceManager().GetString("10.9.6.59", UiStrings.resourceCulture);
            }
        }

        public static string LocalizedText041()
        {
            return UiStrings.GetResourceManager().GetString("10.9.6.60", UiStrings.resourceCulture);
        }

        public static string LocalizedText042()
        {
            return UiStrings.GetResourceManager().GetString("10.9.6.61", UiStrings.resourceCulture);
        }

        public static string LocalizedText043()
        {
            return UiStrings.GetResourceManager().GetString("10.9.6.62", UiStrings.resourceCulture);
        }

        public static string LocalizedText044
        {
            get
            {
                return UiStrings.GetResourceManager().GetString("10.9.6.63", UiStrings.resourceCulture);
            }
        }

        public static string LocalizedText045
        {
            get
            {
                return UiStrings.GetResourceManager().GetString("10.9.6.64", UiStrings.resourceCulture);
            }
        }

        public static string LocalizedText046
        {
            get
            {
                return UiStrings.GetResourceManager().GetString("10.9.6.65", UiStrings.resourceCulture);
            }
        }

        public static string LocalizedText047
        {
            get
            {
                return UiStrings.GetResourceManager().GetString("10.9.6.66", UiStrings.resourceCulture);
            }
        }

        public static string LocalizedText048()
        {
            return UiStrings.GetResourceManager().GetString("10.9.6.67", UiStrings.resourceCulture);
        }

        public static string LocalizedText049
        {
            get
            {
                return UiStrings.GetResourceManager().GetString("10.9.6.68", UiStrings.resourceCulture);
            }
        }

        public static string LocalizedText050
        {
            get
            {
                return UiStrings.GetResourceManager().GetString("10.9.6.69", UiStrings.resourceCulture);
            }
        }

        public static string LocalizedText051
        {
            get
            {
                return UiStrings.GetResourceManager().GetString("10.9.6.70", UiStrings.resourceCulture);
            }
        }

        public static string LocalizedText052()
        {
            return UiStrings.GetResourceManager().GetString("10.9.6.71", UiStrings.resourceCulture);
        }

        public static string LocalizedText053
        {
            get
            {
                return UiStrings.GetResourceManager().GetString("10.9.6.72", UiStrings.resourceCulture);
            }
        }

        public static string LocalizedText054
        {
            get
            {
                return UiStrings.GetResourceManager().GetString("10.9.6.73", UiStrings.resourceCulture);
            }
        }

        public static string LocalizedText055
        {
            get
            {
                return UiStrings.GetResourceManager().GetString("10.9.6.74", UiStrings.resourceCulture);
            }
        }

        public static string LocalizedText056
        {
            get
            {
                return UiStrings.GetResourceManager().GetString("10.9.6.75", UiStrings.resourceCulture);
            }
        }

        public static string LocalizedText057()
        {
            return UiStrings.GetResourceManager().GetString("10.9.6.76", UiStrings.resourceCulture);
        }

        public static string LocalizedText058
        {
            get
            {
                return UiStrings.GetResourceManager().GetString("10.9.6.77", UiStrings.resourceCulture);
            }
        }

        public static string LocalizedText059()
        {
            return UiStrings.GetResourceManager().GetString("10.9.6.78", UiStrings.resourceCulture);
        }

        public static string LocalizedText060
        {
            get
            {
                return UiStrings.GetResourceManager().GetString("10.9.6.79", UiStrings.resourceCulture);
            }
        }

        public static string LocalizedText061
        {
            get
            {
                return UiStrings.GetResourceManager().GetString("10.9.6.80", UiStrings.resourceCulture);
            }
        }

        public static string LocalizedText062
        {
            get
            {
                return UiStrings.GetResourceManager().GetString("10.9.6.81", UiStrings.resourceCulture);
            }
        }

        public static string LocalizedText063
        {
            get
            {
                return UiStrings.GetResourceManager().GetString("10.9.6.82", UiStrings.resourceCulture);
            }
        }

        public static string LocalizedText064
        {
            get
            {
                return UiStrings.GetResourceManager().GetString("10.9.6.83", UiStrings.resourceCulture);
            }
        }

        public static string LocalizedText065
        {
            get
            {
                return UiStrings.GetResourceManager().GetString("10.9.6.84", UiStrings.resourceCulture);
            }
        }

        public static string LocalizedText066
        {
            get
            {
                return UiStrings.GetResourceManager().GetString("10.9.6.85", UiStrings.resourceCulture);
            }
        }

        public static string LocalizedText067
        {
            get
            {
                return UiStrings.GetResourceManager().GetString("10.9.6.86", UiStrings.resourceCulture);
            }
        }

        public static string LocalizedText068
        {
            get
            {
                return UiStrings.GetResourceManager().GetString("10.9.6.87", UiStrings.resourceCulture);
            }
        }

        public static string LocalizedText069
        {
            get
            {
                return UiStrings.GetResourceManager().GetString("10.9.6.88", UiStrings.resourceCulture);
            }
        }

        public static string LocalizedText070
        {
            get
            {
                return UiStrings.GetResourceManager().GetString("10.9.6.89", UiStrings.resourceCulture);
            }
        }

        public static string LocalizedText071()
        {
            return UiStrings.GetResourceManager().GetString("10.9.6.90", UiStrings.resourceCulture);
        }

        public static string LocalizedText072()
        {
            return UiStrings.GetResourceManager().GetString("10.9.6.91", UiStrings.resourceCulture);
        }

        public static string LocalizedText073()
        {
            return UiStrings.GetResourceManager().GetString("10.9.6.92", UiStrings.resourceCulture);
        }

        public static string LocalizedText074()
        {
            return UiStrings.GetResourceManager().GetString("10.9.6.93", UiStrings.resourceCulture);
        }

        public static string LocalizedText075()
        {
            return UiStrings.GetResourceManager().GetString("10.9.6.94", UiStrings.resourceCulture);
        }

        public static string LocalizedText076()
        {
            return UiStrings.GetResourceManager().GetString("10.9.6.95", UiStrings.resourceCulture);
        }

        public static string LocalizedText077()
        {
            return UiStrings.GetResourceManager().GetString("10.9.6.96", UiStrings.resourceCulture);
        }

        public static string LocalizedText078
        {
            get
            {
                return UiStrings.GetResourceManager().GetString("10.9.6.97", UiStrings.resourceCulture);
            }
        }

        public static string LocalizedText079
        {
            get
            {
                return UiStrings.GetResourceManager().GetString("10.9.6.98", UiStrings.resourceCulture);
            }
        }

        public static string LocalizedText080
        {
            get
            {
                return UiStrings.GetResourceManager().GetString("10.9.6.99", UiStrings.resourceCulture);
            }
        }

        public static string LocalizedText081
        {
            get
            {
                return UiStrings.GetResourceManager().GetString("10.9.6.100", UiStrings.resourceCulture);
            }
        }

        public static string LocalizedText082
        {
            get
            {
                return UiStrings.GetResourceManager().GetString("10.9.6.101", UiStrings.resourceCulture);
            }
        }

        public static string LocalizedText083
        {
            get
            {
                return UiStrings.GetResourceManager().GetString("10.9.6.102", UiStrings.resourceCulture);
            }
        }

        public static string LocalizedText084()
        {
            return UiStrings.GetResourceManager().GetString("10.9.6.103", UiStrings.resourceCulture);
        }

        public static string LocalizedText085()
        {
            return UiStrings.GetResourceManager().GetString("10.9.6.104", UiStrings.resourceCulture);
        }

        public static string LocalizedText086()
        {
            return UiStrings.GetResourceManager().GetString("10.9.6.105", UiStrings.resourceCulture);
        }

        public static string LocalizedText087()
        {
            return UiStrings.GetResourceManager().GetString("10.9.6.106", UiStrings.resourceCulture);
        }

        public static string LocalizedText088()
        {
            return UiStrings.GetResourceManager().GetString("10.9.6.107", UiStrings.resourceCulture);
        }

        public static string LocalizedText089()
        {
            return UiStrings.GetResourceManager().GetString("10.9.6.108", UiStrings.resourceCulture);
        }

        public static string LocalizedText090()
        {
            return UiStrings.GetResourceManager().GetString("10.9.6.109", UiStrings.resourceCulture);
        }

        public static string LocalizedText091()
        {
            return UiStrings.GetResourceManager().GetString("10.9.6.110", UiStrings.resourceCulture);
        }

        public static string LocalizedText092()
        {
            return UiStrings.GetResourceManager().GetString("10.9.6.111", UiStrings.resourceCulture);
        }

        public static string LocalizedText093()
        {
            return UiStrings.GetResourceManager().GetString("10.9.6.112", UiStrings.resourceCulture);
        }

        public static string LocalizedText094()
        {
            return UiStrings.GetResourceManager().GetString("10.9.6.113", UiStrings.resourceCulture);
        }

        public static string LocalizedText095()
        {
            return UiStrings.GetResourceManager().GetString("10.9.6.114", UiStrings.resourceCulture);
        }

        public static string LocalizedText096()
        {
            return UiStrings.GetResourceManager().GetString("10.9.6.115", UiStrings.resourceCulture);
        }

        public static string LocalizedText097()
        {
            return UiStrings.GetResourceManager().GetString("10.9.6.116", UiStrings.resourceCulture);
        }

        public static string LocalizedText098()
        {
            return UiStrings.GetResourceManager().GetString("10.9.6.117", UiStrings.resourceCulture);
        }

        public static string LocalizedText099
        {
            get
            {
                return UiStrings.GetResourceManager().GetString("10.9.6.118", UiStrings.resourceCulture);
            }
        }

        public static string LocalizedText100()
        {
            return UiStrings.GetResourceManager().GetString("10.9.6.119", UiStrings.resourceCulture);
        }

        public static string LocalizedText101()
        {
            return UiStrings.GetResourceManager().GetString("10.9.6.120", UiStrings.resourceCulture);
        }

        public static string LocalizedText102()
        {
            return UiStrings.GetResourceManager().GetString("10.9.6.121", UiStrings.resourceCulture);
        }

        public static string LocalizedText103()
        {
            return UiStrings.GetResourceManager().GetString("10.9.6.122", UiStrings.resourceCulture);
        }

        public static string LocalizedText104()
        {
            return UiStrings.GetResourceManager().GetString("10.9.6.123", UiStrings.resourceCulture);
        }

        public static string LocalizedText105()
        {
            return UiStrings.GetResourceManager().GetString("10.9.6.124", UiStrings.resourceCulture);
        }

        public static string LocalizedText106()
        {
            return UiStrings.GetResourceManager().GetString("10.9.6.125", UiStrings.resourceCulture);
        }

        public static string LocalizedText107
        {
            get
            {
                return UiStrings.GetResourceManager().GetString("10.9.6.126", UiStrings.resourceCulture);
            }
        }

        public static string LocalizedText108
        {
            get
            {
                return UiStrings.GetResourceManager().GetString("10.9.6.127", UiStrings.resourceCulture);
            }
        }

        public static string LocalizedText109
        {
            get
            {
                return UiStrings.GetResourceManager().GetString("10.9.6.128", UiStrings.resourceCulture);
            }
        }

        public static string LocalizedText110
        {
            get
            {
                return UiStrings.GetResourceManager().GetString("10.9.6.129", UiStrings.resourceCulture);
            }
        }

        public static string LocalizedText111()
        {
            return UiStrings.GetResourceManager().GetString("10.9.6.130", UiStrings.resourceCulture);
        }

        public static string LocalizedText112()
        {
            return UiStrings.GetResourceManager().GetString("10.9.6.131", UiStrings.resourceCulture);
        }

        public static string LocalizedText113
        {
            get
            {
                return UiStrings.GetResourceManager().GetString("10.9.6.132", UiStrings.resourceCulture);
            }
        }

        public static string LocalizedText114()
        {
            return UiStrings.GetResourceManager().GetString("10.9.6.133", UiStrings.resourceCulture);
        }

        public static string LocalizedText115()
        {
            return UiStrings.GetResourceManager().GetString("10.9.6.134", UiStrings.resourceCulture);
        }

        public static string LocalizedText116()
        {
            return UiStrings.GetResourceManager().GetString("10.9.6.135", UiStrings.resourceCulture);
        }

        public static string LocalizedText117()
        {
            return UiStrings.GetResourceManager().GetString("10.9.6.136", UiStrings.resourceCulture);
        }

        public static string LocalizedText118()
        {
            return UiStrings.GetResourceManager().GetString("10.9.6.137", UiStrings.resourceCulture);
        }

        public static string LocalizedText119
        {
            get
            {
                return UiStrings.GetResourceManager().GetString("10.9.6.138", UiStrings.resourceCulture);
            }
        }

        public static string LocalizedText120
        {
            get
            {
                return UiStrings.GetResourceManager().GetString("10.9.6.139", UiStrings.resourceCulture);
            }
        }

        public static string LocalizedText121
        {
            get
            {
                return UiStrings.GetResourceManager().GetString("10.9.6.140", UiStrings.resourceCulture);
            }
        }

        public static string LocalizedText122
        {
            get
            {
                return UiStrings.GetResourceManager().GetString("10.9.6.141", UiStrings.resourceCulture);
            }
        }

        public static string LocalizedText123()
        {
            return UiStrings.GetResourceManager().GetString("10.9.6.142", UiStrings.resourceCulture);
        }

        public static string LocalizedText124
        {
            get
            {
                return UiStrings.GetResourceManager().GetString("10.9.6.143", UiStrings.resourceCulture);
            }
        }

        public static string LocalizedText125
        {
            get
            {
                return UiStrings.GetResourceManager().GetString("10.9.6.144", UiStrings.resourceCulture);
            }
        }

        public static string LocalizedText126
        {
            get
            {
                return UiStrings.GetResourceManager().GetString("10.9.6.145", UiStrings.resourceCulture);
            }
        }

        public static string LocalizedText127
        {
            get
            {
                return UiStrings.GetResourceManager().GetString("10.9.6.146", UiStrings.resourceCulture);
            }
        }

        public static string LocalizedText128
        {
            get
            {
                return UiStrings.GetResourceManager().GetString("10.9.6.147", UiStrings.resourceCulture);
            }
        }

        public static string LocalizedText129()
        {
            return UiStrings.GetResourceManager().GetString("10.9.6.148", UiStrings.resourceCulture);
        }

        public static string LocalizedText130()
        {
            return UiStrings.GetResourceManager().GetString("10.9.6.149", UiStrings.resourceCulture);
        }

        public static string LocalizedText131()
        {
            return UiStrings.GetResourceManager().GetString("10.9.6.150", UiStrings.resourceCulture);
        }

        public static string LocalizedText132
        {
            get
            {
                return UiStrings.GetResourceManager().GetString("10.9.6.151", UiStrings.resourceCulture);
            }
        }

        public static string LocalizedText133
        {
            get
            {
                return UiStrings.GetResourceManager().GetString("10.9.6.152", UiStrings.resourceCulture);
            }
        }

        public static string LocalizedText134()
        {
            return UiStrings.GetResourceManager().GetString("10.9.6.153", UiStrings.resourceCulture);
        }

        public static string LocalizedText135()
        {
            return UiStrings.GetResourceManager().GetString("10.9.6.154", UiStrings.resourceCulture);
        }

        public static string LocalizedText136()
        {
            return UiStrings.GetResourceManager().GetString("10.9.6.155", UiStrings.resourceCulture);
        }

        public static string LocalizedText137
        {
            get
            {
                return UiStrings.GetResourceManager().GetString("10.9.6.156", UiStrings.resourceCulture);
            }
        }

        public static string LocalizedText138()
        {
            return UiStrings.GetResourceManager().GetString("10.9.6.157", UiStrings.resourceCulture);
        }

        public static string LocalizedText139
        {
            get
            {
                return UiStrings.GetResourceManager().GetString("10.9.6.158", UiStrings.resourceCulture);
            }
        }

        public static string LocalizedText140
        {
            get
            {
                return UiStrings.GetResourceManager().GetString("10.9.6.159", UiStrings.resourceCulture);
            }
        }

        public static string LocalizedText141()
        {
            return UiStrings.GetResourceManager().GetString("10.9.6.160", UiStrings.resourceCulture);
        }

        public static string LocalizedText142()
        {
            return UiStrings.GetResourceManager().GetString("10.9.6.161", UiStrings.resourceCulture);
        }

        public static string LocalizedText143()
        {
            return UiStrings.GetResourceManager().GetString("10.9.6.162", UiStrings.resourceCulture);
        }

        public static string LocalizedText144()
        {
            return UiStrings.GetResourceManager().GetString("10.9.6.163", UiStrings.resourceCulture);
        }

        public static string LocalizedText145
        {
            get
            {
                return UiStrings.GetResourceManager().GetString("10.9.6.164", UiStrings.resourceCulture);
            }
        }

        public static string LocalizedText146
        {
            get
            {
                return UiStrings.GetResourceManager().GetString("10.9.6.165", UiStrings.resourceCulture);
            }
        }

        public static string LocalizedText147
        {
            get
            {
                return UiStrings.GetResourceManager().GetString("10.9.6.166", UiStrings.resourceCulture);
            }
        }

        public static string LocalizedText148()
        {
            return UiStrings.GetResourceManager().GetString("10.9.6.167", UiStrings.resourceCulture);
        }

        public static string LocalizedText149
        {
            get
            {
                return UiStrings.GetResourceManager().GetString("10.9.6.168", UiStrings.resourceCulture);
            }
        }

        public static string LocalizedText150
        {
            get
            {
                return UiStrings.GetResourceManager().GetString("10.9.6.169", UiStrings.resourceCulture);
            }
        }

        public static string LocalizedText151
        {
            get
            {
                return UiStrings.GetResourceManager().GetString("10.9.6.170", UiStrings.resourceCulture);
            }
        }

        public static string LocalizedText152
        {
            get
            {
                return UiStrings.GetResourceManager().GetString("10.9.6.171", UiStrings.resourceCulture);
            }
        }

        public static string LocalizedText153
        {
            get
            {
                return UiStrings.GetResourceManager().GetString("10.9.6.172", UiStrings.resourceCulture);
            }
        }

        public static string LocalizedText154
        {
            get
            {
                return UiStrings.GetResourceManager().GetString("10.9.6.173", UiStrings.resourceCulture);
            }
        }

        public static string LocalizedText155
        {
            get
            {
                return UiStrings.GetResourceManager().GetString("10.9.6.174", UiStrings.resourceCulture);
            }
        }

        public static string LocalizedText156()
        {
            return UiStrings.GetResourceManager().GetString("10.9.6.175", UiStrings.resourceCulture);
        }

        public static string LocalizedText157()
        {
            return UiStrings.GetResourceManager().GetString("10.9.6.176", UiStrings.resourceCulture);
        }

        public static string LocalizedText158
        {
            get
            {
                return UiStrings.GetResourceManager().GetString("10.9.6.177", UiStrings.resourceCulture);
            }
        }

        public static string LocalizedText159()
        {
            return UiStrings.GetResourceManager().GetString("10.9.6.178", UiStrings.resourceCulture);
        }

        public static string LocalizedText160()
        {
            return UiStrings.GetResourceManager().GetString("10.9.6.179", UiStrings.resourceCulture);
        }

        public static string LocalizedText161
        {
            get
            {
                return UiStrings.GetResourceManager().GetString("10.9.6.180", UiStrings.resourceCulture);
            }
        }

        public static string LocalizedText162
        {
            get
            {
                return UiStrings.GetResourceManager().GetString("10.9.6.181", UiStrings.resourceCulture);
            }
        }

        public static string LocalizedText163()
        {
            return UiStrings.GetResourceManager().GetString("10.9.6.182", UiStrings.resourceCulture);
        }

        public static string LocalizedText164
        {
            get
            {
                return UiStrings.GetResourceManager().GetString("10.9.6.183", UiStrings.resourceCulture);
            }
        }

        public static string LocalizedText165
        {
            get
            {
                return UiStrings.GetResourceManager().GetString("10.9.6.184", UiStrings.resourceCulture);
            }
        }

        public static string LocalizedText166
        {
            get
            {
                return UiStrings.GetResourceManager().GetString("10.9.6.185", UiStrings.resourceCulture);
            }
        }

        public static string LocalizedText167()
        {
            return UiStrings.GetResourceManager().GetString("10.9.6.186", UiStrings.resourceCulture);
        }

        public static string LocalizedText168()
        {
            return UiStrings.GetResourceManager().GetString("10.9.6.187", UiStrings.resourceCulture);
        }

        public static string LocalizedText169
        {
            get
            {
                return UiStrings.GetResourceManager().GetString("10.9.6.188", UiStrings.resourceCulture);
            }
        }

        public static string LocalizedText170()
        {
            return UiStrings.GetResourceManager().GetString("10.9.6.189", UiStrings.resourceCulture);
        }

        public static string LocalizedText171()
        {
            return UiStrings.GetResourceManager().GetString("10.9.6.190", UiStrings.resourceCulture);
        }

        public static string LocalizedText172()
        {
            return UiStrings.GetResourceManager().GetString("10.9.6.191", UiStrings.resourceCulture);
        }

        public static string LocalizedText173()
        {
            return UiStrings.GetResourceManager().GetString("10.9.6.192", UiStrings.resourceCulture);
        }

        public static string LocalizedText174()
        {
            return UiStrings.GetResourceManager().GetString("10.9.6.193", UiStrings.resourceCulture);
        }

        public static string LocalizedText175()
        {
            return UiStrings.GetResourceManager().GetString("10.9.6.194", UiStrings.resourceCulture);
        }

        public static string LocalizedText176()
        {
            return UiStrings.GetResourceManager().GetString("10.9.6.195", UiStrings.resourceCulture);
        }

        public static string LocalizedText177()
        {
            return UiStrings.GetResourceManager().GetString("10.9.6.196", UiStrings.resourceCulture);
        }

        public static string LocalizedText178()
        {
            return UiStrings.GetResourceManager().GetString("10.9.6.197", UiStrings.resourceCulture);
        }

        public static string LocalizedText179
        {
            get
            {
                return UiStrings.GetResourceManager().GetString("10.9.6.198", UiStrings.resourceCulture);
            }
        }

        public static string LocalizedText180
        {
            get
            {
                return UiStrings.GetResourceManager().GetString("10.9.6.199", UiStrings.resourceCulture);
            }
        }

        public static string LocalizedText181
        {
            get
            {
                return UiStrings.GetResourceManager().GetString("10.9.6.200", UiStrings.resourceCulture);
            }
        }

        public static string LocalizedText182()
        {
            return UiStrings.GetResourceManager().GetString("10.9.6.201", UiStrings.resourceCulture);
        }

        public static string LocalizedText183
        {
            get
            {
                return UiStrings.GetResourceManager().GetString("10.9.6.202", UiStrings.resourceCulture);
            }
        }

        public static string LocalizedText184
        {
            get
            {
                return UiStrings.GetResourceManager().GetString("10.9.6.203", UiStrings.resourceCulture);
            }
        }

        public static string LocalizedText185
        {
            get
            {
                return UiStrings.GetResourceManager().GetString("10.9.6.204", UiStrings.resourceCulture);
            }
        }

        public static string LocalizedText186
        {
            get
            {
                return UiStrings.GetResourceManager().GetString("10.9.6.205", UiStrings.resourceCulture);
            }
        }

        public static string LocalizedText187()
        {
            return UiStrings.GetResourceManager().GetString("10.9.6.206", UiStrings.resourceCulture);
        }

        public static string LocalizedText188
        {
            get
            {
                return UiStrings.GetResourceManager().GetString("10.9.6.207", UiStrings.resourceCulture);
            }
        }

        public static string LocalizedText189
        {
            get
            {
                return UiStrings.GetResourceManager().GetString("10.9.6.208", UiStrings.resourceCulture);
            }
        }

        public static string LocalizedText190
        {
            get
            {
                return UiStrings.GetResourceManager().GetString("10.9.6.209", UiStrings.resourceCulture);
            }
        }

        public static string LocalizedText191
        {
            get
            {
                return UiStrings.GetResourceManager().GetString("10.9.6.210", UiStrings.resourceCulture);
            }
        }

        public static string LocalizedText192
        {
            get
            {
                return UiStrings.GetResourceManager().GetString("10.9.6.211", UiStrings.resourceCulture);
            }
        }

        public static string LocalizedText193()
        {
            return UiStrings.GetResourceManager().GetString("10.9.6.212", UiStrings.resourceCulture);
        }

        public static string LocalizedText194
        {
            get
            {
                return UiStrings.GetResourceManager().GetString("10.9.6.213", UiStrings.resourceCulture);
            }
        }

        public static string LocalizedText195()
        {
            return UiStrings.GetResourceManager().GetString("10.9.6.214", UiStrings.resourceCulture);
        }

        public static string LocalizedText196()
        {
            return UiStrings.GetResourceManager().GetString("10.9.6.215", UiStrings.resourceCulture);
        }

        public static string LocalizedText197
        {
            get
            {
                return UiStrings.GetResourceManager().GetString("10.9.6.216", UiStrings.resourceCulture);
            }
        }

        public static string LocalizedText198
        {
            get
            {
                return UiStrings.GetResourceManager().GetString("10.9.6.217", UiStrings.resourceCulture);
            }
        }

        public static string LocalizedText199()
        {
            return UiStrings.GetResourceManager().GetString("10.9.6.218", UiStrings.resourceCulture);
        }

        public static string LocalizedText200
        {
            get
            {
                return UiStrings.GetResourceManager().GetString("10.9.6.219", UiStrings.resourceCulture);
            }
        }

        public static string LocalizedText201
        {
            get
            {
                return UiStrings.GetResourceManager().GetString("10.9.6.220", UiStrings.resourceCulture);
            }
        }

        public static string LocalizedText202
        {
            get
            {
                return UiStrings.GetResourceManager().GetString("10.9.6.221", UiStrings.resourceCulture);
            }
        }

        public static string LocalizedText203()
        {
            return UiStrings.GetResourceManager().GetString("10.9.6.222", UiStrings.resourceCulture);
        }

        public static string LocalizedText204()
        {
            return UiStrings.GetResourceManager().GetString("10.9.6.223", UiStrings.resourceCulture);
        }

        public static string LocalizedText205
        {
            get
            {
                return UiStrings.GetResourceManager().GetString("10.9.6.224", UiStrings.resourceCulture);
            }
        }

        public static string LocalizedText206()
        {
            return UiStrings.GetResourceManager().GetString("10.9.6.225", UiStrings.resourceCulture);
        }

        public static string LocalizedText207()
        {
            return UiStrings.GetResourceManager().GetString("10.9.6.226", UiStrings.resourceCulture);
        }

        public static string LocalizedText208()
        {
            return UiStrings.GetResourceManager().GetString("10.9.6.227", UiStrings.resourceCulture);
        }

        public static string LocalizedText209()
        {
            return UiStrings.GetResourceManager().GetString("10.9.6.228", UiStrings.resourceCulture);
        }

        public static string LocalizedText210()
        {
            return UiStrings.GetResourceManager().GetString("10.9.6.229", UiStrings.resourceCulture);
        }

        public static string LocalizedText211()
        {
            return UiStrings.GetResourceManager().GetString("10.9.6.230", UiStrings.resourceCulture);
        }

        public static string LocalizedText212()
        {
            return UiStrings.GetResourceManager().GetString("10.9.6.231", UiStrings.resourceCulture);
        }

        public static string LocalizedText213()
        {
            return UiStrings.GetResourceManager().GetString("10.9.6.232", UiStrings.resourceCulture);
        }

        public static string LocalizedText214()
        {
            return UiStrings.GetResourceManager().GetString("10.9.6.233", UiStrings.resourceCulture);
        }

        public static string LocalizedText215()
        {
            return UiStrings.GetResourceManager().GetString("10.9.6.234", UiStrings.resourceCulture);
        }

        public static string LocalizedText216()
        {
            return UiStrings.GetResourceManager().GetString("10.9.6.235", UiStrings.resourceCulture);
        }

        public static string LocalizedText217()
        {
            return UiStrings.GetResourceManager().GetString("10.9.6.236", UiStrings.resourceCulture);
        }

        public static string LocalizedText218()
        {
            return UiStrings.GetResourceManager().GetString("10.9.6.237", UiStrings.resourceCulture);
        }

        public static string LocalizedText219()
        {
            return UiStrings.GetResourceManager().GetString("10.9.6.238", UiStrings.resourceCulture);
        }

        public static string LocalizedText220
        {
            get
            {
                return UiStrings.GetResourceManager().GetString("10.9.6.239", UiStrings.resourceCulture);
            }
        }
    }
}
