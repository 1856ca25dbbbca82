/*
 * Wraps XmlSerializer to turn objects into XML files or strings and back, and reads single node
 * values by XPath. The methods differ in how they fail: Serialiaze to a file closes its stream and
 * rethrows, Deserialize<T> lets exceptions pass, and the other conversions return null or an empty
 * string. The node readers return "-1" when the XPath finds nothing, so that cannot be told apart
 * from a real value of -1.
 */
using System;
using System.Xml;
using System.IO;
using System.Xml.Serialization;
using System.Xml.Schema;
namespace Util.Common
{
    
    public sealed class XmlHelper
    {
        /// <summary>
        /// 序列化对象为xml格式的文件
        /// </summary>
        /// <param name="filepath">生成的xml文件的保存路径</param>
        /// <param name="obj">序列化对象</param>
        /// <param name="type">
        /// 序列化对象的类型
        /// 如：typeof(List&lt;Student&gt;)
        /// </param>
        public static void Serialiaze(string filepath, object obj, System.Type type)
        {
            FileStream stream = null;
            try
            {
                //设置型序列化格式
                XmlSerializer xmlSerializer = new XmlSerializer(type);
                // FileMode.Create overwrites an existing file at filepath.
                stream = new FileStream(filepath, FileMode.Create);
                xmlSerializer.Serialize(stream, obj);
                stream.Close();
            }
            catch (Exception)
            {
                if (stream != null)
                    stream.Close();
                throw;
            }
        }

        /// <summary>
        /// 反序列化xml格式文件为对象
        /// </summary>
        /// <param name="filepath">xml格式文件的路径</param>
        /// <param name="type">
        /// 反序列化对象的类型
        /// 如：typeof(List&lt;Student&gt;)
        /// </param>
        public static object Deserialize(string filepath, System.Type type)
        {
            // Stays null when the file is missing, doesn't match type, or fails in any other way.
            object resultobj = null;
            FileStream stream = null;
            try
            {
                XmlSerializer xmlSerializer = new XmlSerializer(type);
                stream = new FileStream(filepath, FileMode.Open, System.IO.FileAccess.Read);
                resultobj = xmlSerializer.Deserialize(stream);
                stream.Close();
            }
            catch (Exception)
            {
                if (stream != null)
                    stream.Close();
            }
            return resultobj;
        }

        /// <summary>
        /// 序列化对象为xml格式的字符串
        /// </summary>
        /// <param name="obj"></param>
        /// <param name="type"></param>
        public static string SerialiazeText(object obj, System.Type type)
        {
            StringWriter writer = null;
            try
            {
                XmlSerializer xmlSerializer = new XmlSerializer(type);
                // A StringWriter reports UTF-16, so the XML declaration written here names utf-16;
                // reading the text with ToString still works after Close.
                writer = new StringWriter();
                xmlSerializer.Serialize(writer, obj);
                writer.Close();
                return writer.ToString();
            }
            catch (Exception)
            {
                if (writer != null)
                    writer.Close();
                return string.Empty;
            }
        }

        /// <summary>
        /// 反序列化xml格式的字符串为对象
        /// </summary>
        /// <param name="txt"></param>
        /// <param name="type"></param>
        public static object DeserializeText(string txt, System.Type type)
        {
            XmlTextReader reader = null;
            try
            {
                XmlSerializer xmlSerializer = new XmlSerializer(type);
                reader = new XmlTextReader(new StringReader(txt));
                // With no resolver, external references in the text are not fetched.
                reader.XmlResolver = null;
                object obj = xmlSerializer.Deserialize(reader);
                return obj;
            }
            catch (Exception)
            {
                if (reader != null)
                    reader.Close();
                // Any failure, including malformed XML or a type mismatch, returns null.
                return null;
            }
        }

        public static string Serialiaze<T>(T obj)
        {
            string result = null;
            StringWriter sw = null;

            try
            {
                XmlSerializer serializer = new XmlSerializer(typeof(T));
                sw = new StringWriter();
                serializer.Serialize(sw, obj);
                // Stays null if serialization throws, so callers must check for null.
                result = sw.ToString();
            }
            catch (Exception)
            {
                if (sw != null)
                    sw.Close();

            }
            return result;
        }

        public static T Deserialize<T>(string xmlString)
        {
            T obj;
            // Nothing is caught here: malformed XML throws InvalidOperationException to the
            // caller.
            var serializer = new XmlSerializer(typeof(T));
            using (var reader = new StringReader(xmlString))
                obj = (T)serializer.Deserialize(reader);
            return obj;
        }
        #region 单取节点值
        public static string GetNodeText(XmlNode node, string xpath)
        {
            // InnerText joins the text of all descendants; "-1" is returned when the XPath matches
            // nothing.
            string value = "-1";
            XmlNode xn = node.SelectSingleNode(xpath);
            if (xn != null)
            {
                value = xn.InnerText;
            }

            return value;

        }

        public static string GetNodeValue(XmlNode node, string xpath)
        {
            string value = "-1";
            XmlNode xn = node.SelectSingleNode(xpath);
            // Reads the first child's Value, which is the text for an element holding only text
            // but null when that first child is itself an element.
            if (xn != null && xn.FirstChild != null)
            {
                value = xn.FirstChild.Value;
            }

            return value;
        }

        public static string GetNodeAttr(XmlNode node, string xpath, string attr)
        {
            string value = "-1";
            XmlNode xn = node.SelectSingleNode(xpath);
            // Attributes is null for nodes that aren't elements, so an XPath that selects a text
            // node throws here; a missing attribute gives "-1".
            if (xn != null && xn.Attributes[attr] != null)
            {
                value = xn.Attributes[attr].Value;
            }

            return value;
        }
        #endregion
    }
}
