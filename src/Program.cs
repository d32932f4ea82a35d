/*
 * Command-line tool that copies the inner XML of entries in a second XML file into the matching
 * entries of a first file, then saves the first file in place. Main reads the -f1 and -f2 paths,
 * each of which must name an existing file, and an optional -s flag, then calls DA_trans_xml with
 * the UID attribute as the key. Every argument error jumps to the shared exit label. Unless -s is
 * set, the program waits for a key before exiting.
 */
namespace Lite_XML_Tool {
    using System;
    using System.IO;
    using System.Collections.Generic;
    using System.Linq;
    using System.Xml;

    class Program {
        /// <summary>
        /// Copies entry contents from path2 into path1 by matching the ka attribute; returns false
        /// when a file can't be read, parsed or saved.
        /// </summary>
        static bool DA_trans_xml(string path1, string path2, string ka = "UID") {
            // 执行操作之前去除目标文件的“只读”属性。
            File.SetAttributes(path1, FileAttributes.Normal);

            // Keys are upper-cased attribute values, so matching ignores case. A later entry with
            // the same key overwrites an earlier one, so the last one in the second file wins.
            Dictionary<string, XmlNode> dic = new Dictionary<string, XmlNode>();
            XmlDocument xmlSrc1 = new XmlDocument();
            XmlDocument xmlSrc2 = new XmlDocument();
            XmlNodeList nodeList;
            try {
                Console.WriteLine("正在处理：{0:s} ...", path1);
                xmlSrc1.Load(path1);
                xmlSrc2.Load(path2);

                // 读取第2个文件里的数据到字典。
                nodeList = xmlSrc2.SelectNodes("*");
                // SelectNodes("*") on the document yields only the root element, and the inner
                // loop walks its direct children, so entries nested deeper are never matched.
                foreach (XmlNode node in nodeList) {
                    foreach (XmlNode xn in node) {
                        // Non-element children such as text or comments have null Attributes and
                        // are skipped here.
                        if (xn.Attributes != null && xn.Attributes.GetNamedItem(ka) != null) {
                            dic[xn.Attributes.GetNamedItem(ka).Value.ToUpperInvariant()] = xn;
                        }
                    }
                }

                // 把字典里的值写入第1个文件。
                nodeList = xmlSrc1.SelectNodes("*");
                foreach (XmlNode node in nodeList) {
                    foreach (XmlNode xn in node) {
                        if (xn.Attributes != null && xn.Attributes.GetNamedItem(ka) != null) {
                            string k = xn.Attributes.GetNamedItem(ka).Value.ToUpperInvariant();
                            if (dic.ContainsKey(k)) {
                                // Only the content is replaced; the target entry's own attributes,
                                // including its key, stay as they were. Entries with no match are
                                // left untouched.
                                xn.InnerXml = dic[k].InnerXml;
                            }
                        }
                    }
                }

                // Reached only if both loads and the merge raised nothing, so an earlier failure
                // leaves path1 unwritten.
                xmlSrc1.Save(path1);
            } catch (Exception e) {
                Console.WriteLine(e.Message);
                Console.WriteLine("出错！跳过文件：{0:s}", path1);
                return false;
            }
            Console.WriteLine("完成。");
            return true;
        }

        static void Main(string[] args) {
            bool silent = false;
            string path1 = null, path2 = null;
            for (int i = 0; i < args.Length; i++) {
                switch(args[i]) {
                case "-f1":
                    // ElementAtOrDefault gives null when the flag is the last argument, and
                    // File.Exists(null) is false, so a missing value is reported as an error.
                    if (File.Exists(args.ElementAtOrDefault(i + 1))) {
                        path1 = args[i + 1];
                    } else {
                        Console.WriteLine(args.ElementAtOrDefault(i + 1));
                        Console.WriteLine("参数 -f1 错误！");
                        goto endL1;
                    }
                    break;
                    
                case "-f2":
                    if (File.Exists(args.ElementAtOrDefault(i + 1))) {
                        path2 = args[i + 1];
                    } else {
                        Console.WriteLine(args.ElementAtOrDefault(i + 1));
                        Console.WriteLine("参数 -f2 错误！");
                        goto endL1;
                    }
                    break;

                case "-s":
                    silent = true;
                    break;

                }
            }

            if (path1 == null || path2 == null) {
                // When both paths are missing, only the -f1 error is shown.
                Console.WriteLine(path1 == null ? "参数 -f1 错误！" : "参数 -f2 错误！");
                goto endL1;
            }

            if (!DA_trans_xml(path1, path2, "UID")) {
                Console.WriteLine("文件转换失败！");
            }

            // Error jumps land here as well, but -s only suppresses the prompt if it was parsed
            // before the jump.
            endL1:

            // 如果不使用简洁模式。
            if (! silent) {
                Console.WriteLine("按任意键继续...");
                Console.ReadKey(true);
            }
        }
    }
}
