/*
 * A fluent builder describing client test cases, each holding named tests with their script files
 * and dependency scripts. IncludeTestsConfig builds one fixed configuration when its class is
 * initialized and hands out that same object. TestCase and Test keep a Parent link, so any chained
 * call can climb back up: AddTestCase from a test goes through its case to the root builder, and
 * Build at any level returns the root. The builder's lookups search test cases in insertion order
 * by test name.
 */
namespace Aras.Client.Core
{
    using System.Collections.Generic;
    using System.Diagnostics.CodeAnalysis;

    public static class IncludeTestsConfig
    {
        public static IncludeTestsConfigBuilder TakeInstance()
        {
            // Returns the shared object itself, so lists changed through it are changed for every
            // caller.
            return Instance;
        }

        private static IncludeTestsConfigBuilder Build()
        {
            // The indentation is only visual; nesting comes from return types. After a Test,
            // AddTest goes to that test's parent case, so "sampleTest" and "printingTest" both
            // land in "Other". GetTestCaseName("printingTest") therefore returns "Other".
            return new IncludeTestsConfigBuilder().AddTestCase("Other")
                .AddTest("BrowserInfoTest")
                    .AddTestFile("~/Tests/TestCases/Other/BrowserInfoTest.js")
                    .AddDependency("~/javascript/BrowserInfo.js")
                .AddTest("sampleTest")
                    .AddTestFile("~/Tests/TestCases/Other/SampleTest.js")
                .AddTest("printingTest")
                    .AddTestFile("~/Tests/TestCases/Printing/bidiAlgorithmTest.js")
                    .AddDependency("~/Modules/aras.innovator.Printing/Scripts/jspdf.js")
                    .AddDependency("~/Modules/aras.innovator.Printing/Scripts/jspdf.plugin.bidi.js")
                    .AddDependency("~/Modules/aras.innovator.Printing/Scripts/jspdf.plugin.text.js")
                    .AddDependency("~/Modules/aras.innovator.Printing/Scripts/jspdf.plugin.graphics.js")
                .Build();
        }

        /// <summary>
        /// Runs when the class is initialized, so TakeInstance always returns the built
        /// configuration.
        /// </summary>
        internal static IncludeTestsConfigBuilder Instance = Build();
    }

    public class IncludeTestsConfigBuilder : ICanAddTestCase, IBuild
    {
        /// <summary>
        /// Test cases in insertion order; every lookup returns the first match.
        /// </summary>
        private readonly List<TestCase> _testCases = new List<TestCase>();

        public ICanAddTest AddTestCase(string testCaseName)
        {
            // Parent is set here so the case's own AddTestCase and Build can return to this
            // builder.
            var testCase = new TestCase {Parent = this, Name = testCaseName};
            _testCases.Add(testCase);
            return testCase;
        }

        /// <summary>
        /// Returns an empty string when no case holds the name. If several cases share a test name,
        /// the first case wins.
        /// </summary>
        public string GetTestCaseName(string testName)
        {
            foreach (var testCase in _testCases)
            {
                if (testCase.Tests.FindIndex(y => y.Name == testName) >= 0)
                {
                    return testCase.Name;
                }
            }
            return string.Empty;
        }

        /// <summary>
        /// Returns the test's own list, not a copy. An unknown name gives a new empty list.
        /// </summary>
        public IEnumerable<string> GetTestFiles(string testName)
        {
            foreach (var testCase in _testCases)
            {
                var test = testCase.Tests.Find(y => y.Name == testName);
                if (test != null)
                {
                    return test.TestFiles;
                }
            }
            return new List<string>();
        }

        /// <summary>
        /// Same search as GetTestFiles, but for dependency scripts.
        /// </summary>
        public IEnumerable<string> GetDependencies(string testName)
        {
            foreach (var testCase in _testCases)
            {
                var test = testCase.Tests.Find(y => y.Name == testName);
                if (test != null)
                {
                    return test.Dependencies;
                }
            }
            return new List<string>();
        }

        /// <summary>
        /// Ends a chain by returning this builder as the finished configuration.
        /// </summary>
        public IncludeTestsConfigBuilder Build()
        {
            return this;
        }
    }

    public class TestCase : ICanAddTestCase, IBuild, ICanAddTest
    {
        internal IncludeTestsConfigBuilder Parent { get; set; }
        public string Name { get; set; }
        [SuppressMessage("Microsoft.Design", "CA1002:DoNotExposeGenericLists")]
        public List<Test> Tests
        {
            get { return _tests; }
        }
        private readonly List<Test> _tests = new List<Test>();

        public ICanAddTest AddTestCase(string testCaseName)
        {
            // Delegates to the root, so the new case is a sibling and not nested.
            return Parent.AddTestCase(testCaseName);
        }

        public ICanAddTestFile AddTest(string testName)
        {
            // Parent is set so the test's AddTest, AddTestCase, Build and TestCaseName can reach
            // this case.
            var test = new Test {Parent = this, Name = testName};
            _tests.Add(test);
            return test;
        }

        public IncludeTestsConfigBuilder Build()
        {
            // Climbs to the root builder.
            return Parent.Build();
        }
    }

    public class Test : IAddTestFile, ICanAddTestCase, IBuild, ICanAddTest, ICanAddDependency, ICanAddTestFile, IAddDependency
    {
        internal TestCase Parent { get; set; }
        /// <summary>
        /// Reads the parent case's name; Parent is set by TestCase.AddTest.
        /// </summary>
        public string TestCaseName { get { return Parent.Name; } }
        public string Name { get; set; }
        [SuppressMessage("Microsoft.Design", "CA1002:DoNotExposeGenericLists")]
        public List<string> TestFiles { get { return _testFiles; } }
        private readonly List<string> _testFiles = new List<string>();
        [SuppressMessage("Microsoft.Design", "CA1002:DoNotExposeGenericLists")]
        public List<string> Dependencies { get { return _dependencies; } }
        private readonly List<string> _dependencies = new List<string>();


        /// <summary>
        /// Returns the same test, so later files and dependencies attach to it. Order is kept and
        /// duplicates are allowed.
        /// </summary>
        public IAddTestFile AddTestFile(string fileName)
        {
            TestFiles.Add(fileName);
            return this;
        }

        public ICanAddTest AddTestCase(string testCaseName)
        {
            return Parent.AddTestCase(testCaseName);
        }

        public ICanAddTestFile AddTest(string testName)
        {
            // Adds a sibling test to the same case.
            return Parent.AddTest(testName);
        }

        /// <summary>
        /// Stores the path as given; it is listed by GetDependencies.
        /// </summary>
        public IAddDependency AddDependency(string dependencyName)
        {
            Dependencies.Add(dependencyName);
            return this;
        }

        public IncludeTestsConfigBuilder Build()
        {
            return Parent.Build();
        }
    }
}
