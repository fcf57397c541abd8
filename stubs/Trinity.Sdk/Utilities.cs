// Stand-in for the Trinity SDK's Trinity.Utilities (logger, XML serialisation helper) and
// Trinity.Common.Types.ErrorTypes (error info and its formatter). These do their real work.
using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Xml.Serialization;
using Trinity.Common.Types.ErrorTypes;
using Trinity.Runtime.Types;

namespace Trinity.Common.Types.ErrorTypes
{
    public class TrinityErrorInfo
    {
        public string Source;
        public string Function;
        public int Code;
        public string Message;
        public string[] Parameters;
    }

    public static class ExceptionFormatter
    {
        // indexValuePairs: parameter index, value, index, value ...
        public static void Format(ref TrinityErrorInfo errorInfo, string source, string function, int code, string message, params object[] indexValuePairs)
        {
            if (errorInfo == null)
                errorInfo = new TrinityErrorInfo();
            errorInfo.Source = source;
            errorInfo.Function = function;
            errorInfo.Code = code;
            errorInfo.Message = message;
            errorInfo.Parameters = new string[indexValuePairs == null ? 0 : indexValuePairs.Length / 2];
            for (int i = 0; i < errorInfo.Parameters.Length; i++)
                errorInfo.Parameters[i] = indexValuePairs[2 * i] + "=" + indexValuePairs[2 * i + 1];
        }

        public static void Format<T>(out T errorInfo, string source, string function, int code, string message, params object[] indexValuePairs) where T : TrinityErrorInfo, new()
        {
            TrinityErrorInfo info = new T();
            Format(ref info, source, function, code, message, indexValuePairs);
            errorInfo = (T)info;
        }
    }
}

namespace Trinity.Utilities
{
    public interface ITrinityLogger
    {
        void Initialize(string name);
        void Log(string function, TRINITY_LOG_TYPE logType, string message);
        void Cleanup();
    }

    // Writes one line a call to <temp>/Trinity/<name>.log; never throws.
    public class TrinityLogger : ITrinityLogger
    {
        private string m_Name = "Trinity";
        private string m_Path;

        public void Initialize(string name)
        {
            try
            {
                m_Name = name;
                string dir = Path.Combine(Path.GetTempPath(), "Trinity");
                Directory.CreateDirectory(dir);
                m_Path = Path.Combine(dir, string.Join("_", name.Split(Path.GetInvalidFileNameChars())) + ".log");
            }
            catch (Exception)
            {
                m_Path = null;
            }
        }

        public void Log(string function, TRINITY_LOG_TYPE logType, string message)
        {
            try
            {
                string line = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + " [" + logType + "] " + m_Name + "." + function + ": " + message;
                Trace.WriteLine(line);
                if (m_Path != null)
                {
                    lock (this)
                        File.AppendAllText(m_Path, line + Environment.NewLine);
                }
            }
            catch (Exception)
            {
            }
        }

        public void Cleanup()
        {
            m_Path = null;
        }
    }

    public static class TrinityXmlSerializeHelper
    {
        // null for null, empty or invalid XML
        public static object DeserializeXmlString(string xml, Type type)
        {
            if (string.IsNullOrEmpty(xml) || type == null)
                return null;
            try
            {
                using (StringReader reader = new StringReader(xml))
                    return new XmlSerializer(type).Deserialize(reader);
            }
            catch (Exception)
            {
                return null;
            }
        }

        public static bool SerializeToXmlString(object obj, ref string xml)
        {
            if (obj == null)
                return false;
            try
            {
                using (StringWriter writer = new StringWriter())
                {
                    new XmlSerializer(obj.GetType()).Serialize(writer, obj);
                    xml = writer.ToString();
                }
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public static bool SerializeToXmlString<T>(T obj, out string xml)
        {
            xml = null;
            return SerializeToXmlString(obj, ref xml);
        }
    }
}
