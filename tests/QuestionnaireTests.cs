/*
 * xUnit tests for reading and saving questionnaire files. Each test instance works in its own
 * temporary folder, which the constructor creates and Dispose deletes. The tests cover parsing of
 * a sample file that holds comments, round-tripping a saved questionnaire, resetting state on a
 * second read, and failure cases. In the failure cases CloseBoxes collects the captions of the
 * message boxes the library shows and closes them, so no test blocks on a dialog.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using Xunit;

// Windows Forms under Mono wants one thread at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace UniExpQuestionnaire.Tests
{
    public class QuestionnaireTests : IDisposable
    {
        /// <summary>
        /// The name is unique per instance because the Guid is formatted as 32 hex digits with no
        /// hyphens, so parallel or leftover runs never share files.
        /// </summary>
        readonly string folder = Path.Combine(Path.GetTempPath(), "uniexp-" + Guid.NewGuid().ToString("N"));

        /// <summary>
        /// xUnit builds a new instance for each test, so every test starts with an empty folder.
        /// </summary>
        public QuestionnaireTests() { Directory.CreateDirectory(folder); }

        /// <summary>
        /// Recursive delete removes every file the test wrote, including saved output.
        /// </summary>
        public void Dispose() { Directory.Delete(folder, true); }

        string WriteFile(string name, string text)
        {
            string path = Path.Combine(folder, name);
            File.WriteAllText(path, text, Encoding.UTF8);
            return path;
        }

        // Runs the call while a timer closes every form that opens, and returns the captions of
        // the message boxes it closed.
        static List<string> CloseBoxes(Func<bool> call, out bool result)
        {
            // A form that is still open on the next tick, because Close has not finished yet, is
            // recorded once rather than twice.
            var seen = new HashSet<Form>();
            var captions = new List<string>();
            using (var timer = new Timer { Interval = 100 })
            {
                timer.Tick += (sender, e) =>
                {
                    // The list is a copy because closing a form changes Application.OpenForms
                    // while it is being enumerated.
                    foreach (Form form in Application.OpenForms.Cast<Form>().ToList())
                    {
                        if (seen.Add(form)) captions.Add(form.Text);
                        form.Close();
                    }
                };
                timer.Start();
                // The call runs on this thread. A modal box it shows keeps pumping messages, so
                // the timer's Tick still fires and closes the box, which lets the call return. A
                // call that shows no box leaves captions empty.
                result = call();
                timer.Stop();
            }
            return captions;
        }

        /// <summary>
        /// Holds a whole-line // comment, a trailing // comment, a line starting with &amp;, text
        /// after &amp; on a value line, &lt;!-- --&gt; blocks (one of them hiding a whole
        /// question), two Image and two Video elements, and a question whose SeqNum is given both
        /// as an attribute and as a child element.
        /// </summary>
        const string FullFile =
@"<?xml version=""1.0"" encoding=""UTF-8""?>
// 整行注释 <Note>not this</Note>
<Questionnaire Name=""测试问卷"">
	<Description>A short survey</Description> // 行尾注释
	<LayoutWidth>900</LayoutWidth>
	<MaxLayoutHeight>1200</MaxLayoutHeight>
	<Note>header note</Note>
& <Description>not this</Description>
	<Question SeqNum=""1"" VariableName=""q1"">
		<Text>你好吗?</Text>
		<!-- <Text>not this</Text> -->
		<Image FileName=""a.png""></Image>
		<Image Width=""640"" Height=""480""></Image>
		<Audio FileName=""a.wav""></Audio>
		<Video FileName=""v.mp4""></Video>
		<Video Width=""320"" Height=""240""></Video>
		<Type>单选题</Type>
		<OptionalAnswers>Yes;No</OptionalAnswers>
		<OptionalScores>1;0.5</OptionalScores>
		<DefaultAnswer>Yes</DefaultAnswer> & trailing
		<DefaultScore>1.5</DefaultScore>
		<CorrectAnswers>Yes</CorrectAnswers>
	</Question>
<!--
	<Question SeqNum=""9"" VariableName=""hidden"">
	</Question>
-->
	<Question SeqNum=""5"">
		<SeqNum>2</SeqNum>
		<VariableName>q2</VariableName>
		<Text>Rate it</Text>
		<Type>评分题</Type>
		<ScaleLabels>差;好</ScaleLabels>
		<ScalePointNumber>7</ScalePointNumber>
		<ScaleStartPoint>0</ScaleStartPoint>
	</Question>
</Questionnaire>
";

        [Fact]
        public void ReadQuestionnaire_ReadsHeaderQuestionsAndSkipsComments()
        {
            var q = new UniExpQuestionnaire();

            Assert.True(q.ReadQuestionnaire(WriteFile("full.xml", FullFile)));

            Assert.Equal("测试问卷", q.Name);
            // "A short survey" rather than "not this" shows that the line starting with & was not
            // read as a Description.
            Assert.Equal("A short survey", q.Description);
            Assert.Equal(900, q.LayoutWidth);
            Assert.Equal(1200, q.MaxLayoutHeight);
            // The Note inside the whole-line // comment would have given "not this", so this value
            // shows the comment line was skipped.
            Assert.Equal("header note", q.Note);
            // Names are comma-joined in file order, and "hidden" is absent because its question
            // sits inside a <!-- --> block.
            Assert.Equal("q1,q2", q.VariableNames);
            Assert.Equal(2, q.Questions.Count);

            UniExpQuestion first = q.Questions[0];
            Assert.Equal(1, first.SeqNum);
            Assert.Equal("q1", first.VariableName);
            Assert.Equal("你好吗?", first.Text);
            Assert.Equal("a.png", first.ImageFile);
            // The width and height come from a second Image element, so attributes from both Image
            // elements end up on one question; Video below works the same way.
            Assert.Equal(640, first.ImageWidth);
            Assert.Equal(480, first.ImageHeight);
            Assert.Equal("a.wav", first.AudioFile);
            Assert.Equal("v.mp4", first.VideoFile);
            Assert.Equal(320, first.VideoWidth);
            Assert.Equal(240, first.VideoHeight);
            Assert.Equal("单选题", first.Type);
            // Scores pairs OptionalAnswers with OptionalScores by position: "Yes;No" with "1;0.5"
            // gives Yes=1, No=0.5.
            Assert.Equal(new Dictionary<string, double> { { "Yes", 1 }, { "No", 0.5 } }, first.Scores);
            Assert.Equal("Yes", first.DefaultAnswer);
            // DefaultScore is read into Score.
            Assert.Equal(1.5, first.Score);
            Assert.Equal("Yes", first.CorrectAnswers);

            UniExpQuestion second = q.Questions[1];
            // The attribute says 5 and the child element says 2, so 2 shows that the child
            // element's value is the one kept.
            Assert.Equal(2, second.SeqNum);
            Assert.Equal("q2", second.VariableName);
            Assert.Equal("Rate it", second.Text);
            Assert.Equal("评分题", second.Type);
            Assert.Equal("差;好", second.ScaleLabels);
            Assert.Equal(7, second.ScalePointNumber);
            Assert.Equal(0, second.ScaleStartPoint);
        }

        [Fact]
        public void SaveQuestionnaire_WritesWhatReadQuestionnaireReadsBack()
        {
            var q = new UniExpQuestionnaire { Name = "保存", Description = "Saved", LayoutWidth = 700, MaxLayoutHeight = 900, Note = "n" };
            q.Questions.Add(new UniExpQuestion
            {
                SeqNum = 1, VariableName = "choice", Text = "Pick one", ImageFile = "p.png", ImageWidth = 640, ImageHeight = 480,
                VideoFile = "m.mp4", VideoWidth = 320, VideoHeight = 240, AudioFile = "s.wav", Type = "单选题",
                OptionalAnswers = "A;B;C", OptionalScores = "3;2;1", DefaultAnswer = "B", Score = 2.5, CorrectAnswers = "A", Note = "first"
            });
            q.Questions.Add(new UniExpQuestion
            {
                SeqNum = 2, VariableName = "scale", Text = "How much", Type = "评分题", ScaleLabels = "low;high",
                ScalePointNumber = 5, ScaleStartPoint = 0, Note = "second"
            });
            string path = Path.Combine(folder, "saved.xml");

            // The save is checked by reading the file back into a fresh instance, so nothing can
            // come from the saving object's memory.
            Assert.True(q.SaveQuestionnaire(path));
            var back = new UniExpQuestionnaire();
            Assert.True(back.ReadQuestionnaire(path));

            Assert.Equal("保存", back.Name);
            Assert.Equal("Saved", back.Description);
            Assert.Equal(700, back.LayoutWidth);
            Assert.Equal(900, back.MaxLayoutHeight);
            Assert.Equal("n", back.Note);
            Assert.Equal("choice,scale", back.VariableNames);
            Assert.Equal(2, back.Questions.Count);
            // Zip pairs questions by position. The count assertion above ensures no question is
            // left out silently.
            foreach (var pair in q.Questions.Zip(back.Questions, (saved, read) => new { saved, read }))
            {
                Assert.Equal(pair.saved.SeqNum, pair.read.SeqNum);
                Assert.Equal(pair.saved.VariableName, pair.read.VariableName);
                Assert.Equal(pair.saved.Text, pair.read.Text);
                Assert.Equal(pair.saved.ImageFile, pair.read.ImageFile);
                Assert.Equal(pair.saved.ImageWidth, pair.read.ImageWidth);
                Assert.Equal(pair.saved.ImageHeight, pair.read.ImageHeight);
                Assert.Equal(pair.saved.VideoFile, pair.read.VideoFile);
                Assert.Equal(pair.saved.VideoWidth, pair.read.VideoWidth);
                Assert.Equal(pair.saved.VideoHeight, pair.read.VideoHeight);
                Assert.Equal(pair.saved.AudioFile, pair.read.AudioFile);
                Assert.Equal(pair.saved.Type, pair.read.Type);
                Assert.Equal(pair.saved.OptionalAnswers, pair.read.OptionalAnswers);
                Assert.Equal(pair.saved.OptionalScores, pair.read.OptionalScores);
                Assert.Equal(pair.saved.DefaultAnswer, pair.read.DefaultAnswer);
                Assert.Equal(pair.saved.Score, pair.read.Score);
                Assert.Equal(pair.saved.CorrectAnswers, pair.read.CorrectAnswers);
                Assert.Equal(pair.saved.ScaleLabels, pair.read.ScaleLabels);
                Assert.Equal(pair.saved.ScalePointNumber, pair.read.ScalePointNumber);
                Assert.Equal(pair.saved.ScaleStartPoint, pair.read.ScaleStartPoint);
                Assert.Equal(pair.saved.Note, pair.read.Note);
            }
            // Scores is not set directly on the saved question. Its value here comes from
            // OptionalAnswers "A;B;C" and OptionalScores "3;2;1" read from the file.
            Assert.Equal(new Dictionary<string, double> { { "A", 3 }, { "B", 2 }, { "C", 1 } }, back.Questions[0].Scores);
        }

        [Fact]
        public void ReadQuestionnaire_ResetsWhatTheLastFileLeft()
        {
            var q = new UniExpQuestionnaire();
            Assert.True(q.ReadQuestionnaire(WriteFile("full.xml", FullFile)));

            // The same instance reads a second file that has an empty Name and nothing else, so
            // any value left over from the first read would show up below.
            Assert.True(q.ReadQuestionnaire(WriteFile("empty.xml", "<Questionnaire Name=\"\">\n</Questionnaire>\n")));

            Assert.Empty(q.Questions);
            Assert.Equal("", q.Name);
            Assert.Equal("", q.Description);
            Assert.Equal("", q.Note);
            Assert.Equal("", q.VariableNames);
            // 1000 and 1600 are the values the reader falls back to when a file does not set
            // LayoutWidth or MaxLayoutHeight.
            Assert.Equal(1000, q.LayoutWidth);
            Assert.Equal(1600, q.MaxLayoutHeight);
        }

        /// <summary>
        /// The three cases are a non-numeric LayoutWidth, two optional answers with only one score,
        /// and a file that does not exist (null).
        /// </summary>
        [Theory]
        [InlineData("<Questionnaire Name=\"x\">\n<LayoutWidth>wide</LayoutWidth>\n</Questionnaire>\n")]
        [InlineData("<Questionnaire Name=\"x\">\n<Question SeqNum=\"1\" VariableName=\"a\">\n<OptionalAnswers>A;B</OptionalAnswers>\n<OptionalScores>1</OptionalScores>\n</Question>\n</Questionnaire>\n")]
        [InlineData(null)]
        public void ReadQuestionnaire_ReportsABadFileInOneErrorBox(string text)
        {
            // For null no file is written, so the path names a file that does not exist.
            string path = text == null ? Path.Combine(folder, "missing.xml") : WriteFile("bad.xml", text);
            var q = new UniExpQuestionnaire();
            bool result;

            List<string> captions = CloseBoxes(() => q.ReadQuestionnaire(path), out result);

            Assert.False(result);
            // Exactly one box captioned "Error" is expected, so a failure reported twice, or not
            // at all, fails the test.
            Assert.Equal(new[] { "Error" }, captions);
        }

        [Fact]
        public void SaveQuestionnaire_ReportsAFailedSaveInOneErrorBox()
        {
            var q = new UniExpQuestionnaire { Name = "x" };
            bool result;

            // The parent folder "no-such-folder" is never created, so writing the file fails.
            List<string> captions = CloseBoxes(() => q.SaveQuestionnaire(Path.Combine(folder, "no-such-folder", "q.xml")), out result);

            Assert.False(result);
            Assert.Equal(new[] { "Error" }, captions);
        }
    }
}
