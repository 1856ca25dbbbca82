/*
 * Round-trip tests for XmlHelper: a list of Student is serialised to a file and to text and read
 * back, and node text, values and attributes are read by XPath. The failure cases set the
 * contract: a missing file or malformed text gives null, a missing folder throws, and a missing
 * node or attribute gives the string -1.
 */
using System.Collections.Generic;
using System.IO;
using System.Xml;
using Util.Common;
using Xunit;

namespace Util.Tests
{
    public class XmlHelperTests
    {
        /// <summary>
        /// Public with a parameterless constructor and settable properties, as XmlSerializer
        /// requires.
        /// </summary>
        public class Student
        {
            public string Name { get; set; }
            public int Age { get; set; }
        }

        [Fact]
        public void SerializeToFileTextAndBack()
        {
            List<Student> students = new List<Student> { new Student { Name = "张三", Age = 18 }, new Student { Name = "Li", Age = 20 } };
            string file = Path.GetTempFileName();
            XmlHelper.Serialiaze(file, students, typeof(List<Student>));
            List<Student> fromFile = (List<Student>)XmlHelper.Deserialize(file, typeof(List<Student>));
            Assert.Equal(new[] { "张三", "Li" }, fromFile.ConvertAll(s => s.Name));
            Assert.Null(XmlHelper.Deserialize(file + ".missing", typeof(List<Student>)));
            // The folder does not exist, so the write throws DirectoryNotFoundException rather
            // than failing silently.
            Assert.Throws<DirectoryNotFoundException>(() => XmlHelper.Serialiaze(Path.Combine(file + ".missing", "x.xml"), students, typeof(List<Student>)));

            string text = XmlHelper.SerialiazeText(students, typeof(List<Student>));
            Assert.Equal(20, ((List<Student>)XmlHelper.DeserializeText(text, typeof(List<Student>)))[1].Age);
            Assert.Null(XmlHelper.DeserializeText("<not-xml", typeof(List<Student>)));

            // The generic overload takes the type from its argument.
            string generic = XmlHelper.Serialiaze(students[0]);
            Assert.Equal("张三", XmlHelper.Deserialize<Student>(generic).Name);
        }

        [Fact]
        public void NodeTextValueAndAttribute()
        {
            XmlDocument document = new XmlDocument();
            document.LoadXml("<root><item id=\"7\">text<b>bold</b></item><empty/></root>");
            // GetNodeText joins all descendant text, while GetNodeValue returns only the first
            // text child.
            Assert.Equal("textbold", XmlHelper.GetNodeText(document, "/root/item"));
            Assert.Equal("text", XmlHelper.GetNodeValue(document, "/root/item"));
            Assert.Equal("7", XmlHelper.GetNodeAttr(document, "/root/item", "id"));
            Assert.Equal("-1", XmlHelper.GetNodeText(document, "/root/none"));
            // An element with no text gives -1 from GetNodeValue, as do a missing node and a
            // missing attribute.
            Assert.Equal("-1", XmlHelper.GetNodeValue(document, "/root/empty"));
            Assert.Equal("-1", XmlHelper.GetNodeAttr(document, "/root/item", "name"));
        }
    }
}
