/*
 * Runs the built tool as a separate process against XML files in a temporary folder, then checks
 * both what it printed and the resulting files. One test covers a merge that succeeds, and the
 * others cover a broken or locked file and a missing or absent file option. In the failure cases
 * the target must stay exactly as it was written.
 */
namespace Lite_XML_Tool.Tests {
    using System;
    using System.Diagnostics;
    using System.IO;
    using System.Xml;
    using Xunit;

    public class ProgramTests {
        const string Original = "<r><e UID=\"a\">old</e></r>";
        /// <summary>
        /// xUnit creates a new instance for each test, so every test gets its own temp folder and
        /// can reuse names such as t.xml.
        /// </summary>
        readonly string dir = Directory.CreateTempSubdirectory().FullName;

        string Write(string name, string xml) {
            string path = Path.Combine(dir, name);
            File.WriteAllText(path, xml);
            return path;
        }

        // Starts the built program as a user does and returns what it printed.
        static string Run(params string[] args) {
            // Starts the DLL that sits next to the test assembly through the dotnet host and
            // appends the test's arguments after it.
            ProcessStartInfo psi = new ProcessStartInfo("dotnet", [Path.Combine(AppContext.BaseDirectory, "Lite_XML_Tool.dll"), .. args]);
            psi.RedirectStandardOutput = true;
            using (Process p = Process.Start(psi)) {
                // Reads the output to the end before waiting, so the child can't stall on a full
                // pipe. The exit code is never checked.
                string output = p.StandardOutput.ReadToEnd();
                p.WaitForExit();
                return output;
            }
        }

        [Fact]
        public void Merge_CopiesMatchingRootEntries() {
            string target = Write("t.xml", "<r><e UID=\"aB\" k=\"1\">old</e><e UID=\"B\">keep</e><g><e UID=\"C\">deep</e></g></r>");
            // Matching on UID ignores case: both ab and Ab match aB, and the later Ab wins. So aB
            // keeps k="1" and gets <n>last</n>. C nested under g is not matched.
            string source = Write("s.xml", "<r><x UID=\"ab\">first</x><x UID=\"Ab\"><n>last</n></x><x UID=\"C\">new</x></r>");
            // The last assertion shows that the tool clears this flag.
            File.SetAttributes(target, FileAttributes.ReadOnly);

            string output = Run("-f1", target, "-f2", source, "-s");

            Assert.Contains("正在处理：" + target + " ...", output);
            Assert.Contains("完成。", output);
            XmlDocument result = new XmlDocument();
            result.Load(target);
            Assert.Equal("<r><e UID=\"aB\" k=\"1\"><n>last</n></e><e UID=\"B\">keep</e><g><e UID=\"C\">deep</e></g></r>", result.DocumentElement.OuterXml);
            Assert.False(File.GetAttributes(target).HasFlag(FileAttributes.ReadOnly));
        }

        [Fact]
        public void MalformedSource_LeavesTargetUnchanged() {
            string target = Write("t.xml", Original);
            string source = Write("s.xml", "<r><x UID=\"a\">new</r>");
            // The message comes from the same parser, so it matches the tool's printed error
            // exactly.
            string message = Assert.Throws<XmlException>(() => new XmlDocument().Load(source)).Message;

            string output = Run("-f1", target, "-f2", source, "-s");

            Assert.Contains(message, output);
            Assert.Contains("出错！跳过文件：" + target, output);
            Assert.Contains("文件转换失败！", output);
            Assert.Equal(Original, File.ReadAllText(target));

            // A file that can't be opened fails the same way.
            using (new FileStream(target, FileMode.Open, FileAccess.Read, FileShare.None)) {
                Assert.Contains("文件转换失败！", Run("-f1", target, "-f2", Write("s2.xml", "<r/>"), "-s"));
            }
        }

        [Fact]
        public void MissingFile_ReportsOptionAndProcessesNothing() {
            string target = Write("t.xml", Original);
            string source = Write("s.xml", "<r><x UID=\"a\">new</x></r>");
            string missing = Path.Combine(dir, "missing.xml");

            // Putting -s first shows that option order is free. The last case leaves out -f2, so
            // no path is printed before the error.
            foreach ((string[] args, string error) in new[] {
                    (new[] { "-s", "-f1", missing, "-f2", source }, missing + Environment.NewLine + "参数 -f1 错误！"),
                    (new[] { "-s", "-f1", target, "-f2", missing }, missing + Environment.NewLine + "参数 -f2 错误！"),
                    (new[] { "-s", "-f1", target }, "参数 -f2 错误！") }) {
                string output = Run(args);

                Assert.Contains(error, output);
                Assert.DoesNotContain("正在处理", output);
                Assert.Equal(Original, File.ReadAllText(target));
            }
        }
    }
}
