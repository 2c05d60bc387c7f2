/*
 * Loads and stores a questionnaire as line-based, XML-like UTF-8 text, using substring searches
 * rather than an XML parser. ReadQuestionnaire resets the object through InitQuestionnaire and
 * then scans the file. Header tags set questionnaire fields, and each Question start tag opens a
 * nested loop that fills one UniExpQuestion until its closing tag. SaveQuestionnaire writes the
 * same tags back with each element on its own line, leaving out empty strings and the numbers that
 * reading restores as defaults. Both methods catch their exceptions, show a modal error box and
 * return false, so a caller only has to check the returned flag.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows.Forms;

namespace UniExpQuestionnaire
{
    /// <summary>
    /// Holds one questionnaire in public fields that ReadQuestionnaire fills and SaveQuestionnaire
    /// writes. Questions keeps the question objects in the order their start tags appear in the
    /// file.
    /// </summary>
    public class UniExpQuestionnaire
    {
        /// <summary>
        /// Neither ReadQuestionnaire nor SaveQuestionnaire touches Score, Answer or Result, so they
        /// are not part of the file format.
        /// </summary>
        public double Score = 0;
        public string Name = "";
        public string Description = "";
        /// <summary>
        /// The 1000 here, the 1000 in InitQuestionnaire and the 1000 that SaveQuestionnaire
        /// compares against must stay equal, as must the three uses of 1600 for MaxLayoutHeight. If
        /// they differ, an omitted tag reads back as a different size.
        /// </summary>
        public int LayoutWidth = 1000;
        public int MaxLayoutHeight = 1600;
        /// <summary>
        /// Comma-separated variable names collected while reading, in file order; for questions q1
        /// and q2 it becomes "q1,q2". SaveQuestionnaire never writes it, because it is rebuilt from
        /// the questions on every read.
        /// </summary>
        public string VariableNames = "";
        public string Answer = "";
        public string Result = "";
        /// <summary>
        /// SaveQuestionnaire writes the questions in list order, so the list order, not SeqNum,
        /// decides their order in the saved file.
        /// </summary>
        public List<UniExpQuestion> Questions = new List<UniExpQuestion>();
        public string Note = "";

        /// <summary>
        /// The name, description, variable names, questions and note are cleared, and LayoutWidth
        /// and MaxLayoutHeight go back to the defaults that SaveQuestionnaire leaves out. Score,
        /// Answer and Result keep their previous values across reads.
        /// </summary>
        public void InitQuestionnaire()
        {
            Name = "";
            Description = "";
            LayoutWidth = 1000;
            MaxLayoutHeight = 1600;
            VariableNames = "";
            Questions.Clear();
            Note = "";
        }

        /// <summary>
        /// Replaces the current content with the questionnaire in the given UTF-8 file and returns
        /// true once the end of the file is reached without error. On the first unparsable number,
        /// a count mismatch between answers and scores, or any exception such as a missing file, it
        /// shows an error box with the file name and the last counted line and returns false. The
        /// fields then stay partly filled with whatever was read before the failure. Each tag and
        /// its value are expected on a single line.
        /// </summary>
        public bool ReadQuestionnaire(string QuestionnaireFileName)
        {
            // Counts every physical line read, including those skipped inside multi-line comments
            // and inside question bodies, so an error message names the line the reader had
            // reached.
            int LineNum = 0;
            string s;
            string[] Answers, Scores;
            StreamReader sr;
            UniExpQuestion CurrentQuestion;

            // Resetting first keeps a reused object from mixing old questions and variable names
            // into the new file.
            InitQuestionnaire();
            try
            {
                using (sr = new StreamReader(QuestionnaireFileName,Encoding.UTF8))
                {
                    // The outer loop only handles questionnaire-level tags and Question start
                    // lines. Lines between a Question start and its close are consumed by the
                    // inner loop below and never reach these checks.
                    while ((s = sr.ReadLine()) != null)
                    {
                        LineNum++;
                        s.Trim();

                        //空行和注释行
                        if (s.Length == 0) continue;
                        // Lines beginning with // or & are whole-line comments. The s[0] test is
                        // safe because empty lines were skipped just before.
                        if (s.Contains("//") && s.IndexOf("//") == 0) continue;
                        if (s[0] == '&') continue;

                        // Everything after the first // or & on a line is cut off as a trailing
                        // comment, so no value read from the file can contain either sequence.
                        if (s.Contains("//")) s = s.Substring(0, s.IndexOf("//"));
                        if (s.Contains("&")) s = s.Substring(0, s.IndexOf("&"));
                        // A comment opened with <!-- is skipped as a single line when --> is on
                        // the same line. Otherwise every line up to and including the first later
                        // line containing --> is skipped. Text before <!-- on the opening line is
                        // dropped as well. If the file ends inside the comment, the outer ReadLine
                        // returns null and the read ends.
                        if (s.Contains("<!--"))
                        {
                            if (s.Contains("-->")) continue;
                            while ((s = sr.ReadLine()) != null)
                            {
                                LineNum++;
                                if (s.Contains("-->")) break;
                            }
                            continue;
                        }

                        //去掉多余的空格
                        s = s.Replace(" =", "=");
                        // Each Replace removes only one space next to =, < or >, and it is not
                        // repeated. "Name  =" with two spaces becomes "Name =", so a later search
                        // for Name=" fails and the attribute is not read.
                        s = s.Replace("= ", "=");
                        s = s.Replace("< ", "<");
                        s = s.Replace(" <", "<");
                        s = s.Replace("> ", ">");
                        s = s.Replace(" >", ">");

                        // The Questionnaire start tag is matched with its trailing space. Its Name
                        // is cut at the next quote, so Name="" gives an empty name because the
                        // quote sits at index 0. Other attributes on this line are ignored.
                        string start = "<Questionnaire ";
                        if (s.Contains(start))
                        {
                            start = "Name=\"";
                            if (s.Contains(start))
                            {
                                Name = s.Substring(s.IndexOf(start) + start.Length);
                                if (Name.IndexOf("\"") > 0)
                                    Name = Name.Substring(0, Name.IndexOf("\""));
                                else Name = "";
                            }
                            continue;
                        }

                        // The value runs from the opening tag to the first "</" on the same line.
                        // When the value is empty, or the closing tag is on a later line, the
                        // field is set to an empty string.
                        start = "<Description>";
                        if (s.Contains(start))
                        {
                            Description = s.Substring(s.IndexOf(start) + start.Length);
                            if (Description.IndexOf("</") > 0)
                                Description = Description.Substring(0, Description.IndexOf("</"));
                            else Description = "";
                            continue;
                        }

                        // The width must be a whole number. Non-numeric text shows a format error
                        // and ends the read. A number outside the int range throws
                        // OverflowException instead, which only the outer handler catches, so it
                        // gets the general reading message.
                        start = "<LayoutWidth>";
                        if (s.Contains(start))
                        {
                            string l = s.Substring(s.IndexOf(start) + start.Length);
                            if (l.IndexOf("</") > 0)
                                l = l.Substring(0, l.IndexOf("</"));
                            try
                            {
                                LayoutWidth = System.Convert.ToInt32(l);
                            }
                            catch (FormatException e)
                            {
                                MessageBox.Show("Format Error" + QuestionnaireFileName + ", Line " + LineNum + ": " + e.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                                return false;
                            }
                        }

                        // With no else branch here, an empty element such as
                        // <MaxLayoutHeight></MaxLayoutHeight> leaves "</MaxLayoutHeight>" in l.
                        // That string fails to parse, so the read ends with a format error.
                        start = "<MaxLayoutHeight>";
                        if (s.Contains(start))
                        {
                            string l = s.Substring(s.IndexOf(start) + start.Length);
                            if (l.IndexOf("</") > 0)
                                l = l.Substring(0, l.IndexOf("</"));
                            try
                            {
                                MaxLayoutHeight = System.Convert.ToInt32(l);
                            }
                            catch (FormatException e)
                            {
                                MessageBox.Show("Format Error" + QuestionnaireFileName + ", Line " + LineNum + ": " + e.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                                return false;
                            }
                        }

                        // Only a Note outside every Question reaches this check. A Note inside a
                        // question is consumed by the inner loop and stored on that question.
                        start = "<Note>";
                        if (s.Contains(start))
                        {
                            Note = s.Substring(s.IndexOf(start) + start.Length);
                            if (Note.IndexOf("</") > 0)
                                Note = Note.Substring(0, Note.IndexOf("</"));
                            else Note = "";
                            continue;
                        }

                        // The new question is added to Questions before its attributes and body
                        // are parsed, so a question whose parsing fails is still left in the list.
                        // SeqNum and VariableName can come as attributes on this line, which is
                        // how SaveQuestionnaire writes them, or as elements inside the body.
                        start = "<Question ";
                        if (s.Contains(start))
                        {
                            CurrentQuestion = new UniExpQuestion();
                            Questions.Add(CurrentQuestion);

                            // The name is appended to VariableNames right away. If the same
                            // question also has a VariableName element, that value is appended
                            // too, so the question contributes two entries.
                            start = "VariableName=\"";
                            if (s.Contains(start))
                            {
                                CurrentQuestion.VariableName = s.Substring(s.IndexOf(start) + start.Length);
                                if (CurrentQuestion.VariableName.IndexOf("\"") > 0)
                                    CurrentQuestion.VariableName = CurrentQuestion.VariableName.Substring(0, CurrentQuestion.VariableName.IndexOf("\""));
                                else CurrentQuestion.VariableName = "";
                                // The first name starts the list without a leading comma.
                                // Emptiness marks the start of the list, so an empty first name
                                // leaves it empty and the next name starts it; a later empty name
                                // adds a trailing entry, as in "q2,".
                                if (string.IsNullOrEmpty(VariableNames))
                                    VariableNames = CurrentQuestion.VariableName;
                                else VariableNames += "," + CurrentQuestion.VariableName;
                            }

                            // An empty SeqNum="" leaves l empty. Convert.ToInt32 rejects an empty
                            // string with FormatException, so the read ends with an error.
                            start = "SeqNum=\"";
                            if (s.Contains(start))
                            {
                                string l = s.Substring(s.IndexOf(start) + start.Length);
                                if (l.IndexOf("\"") > 0)
                                    l = l.Substring(0, l.IndexOf("\""));
                                else l = "";
                                try
                                {
                                    CurrentQuestion.SeqNum = System.Convert.ToInt32(l);
                                }
                                catch (FormatException e)
                                {
                                    MessageBox.Show("Format Error" + QuestionnaireFileName + ", Line " + LineNum + ": " + e.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                                    return false;
                                }
                            }
                            // Reads this question's body until a line containing </Question> or
                            // the end of the file. The comment and space handling of the outer
                            // loop is repeated here because these lines never go back to it.
                            while ((s = sr.ReadLine()) != null)
                            {
                                LineNum++;

                                s.Trim();
                                if (s.Length == 0) continue;
                                if (s.Contains("//") && s.IndexOf("//") == 0) continue;
                                if (s[0] == '&') continue;

                                // For example, <Text>a & b</Text> is cut to <Text>a , and with no
                                // "</" left the Text becomes empty.
                                if (s.Contains("//")) s = s.Substring(0, s.IndexOf("//"));
                                if (s.Contains("&")) s = s.Substring(0, s.IndexOf("&"));
                                if (s.Contains("<!--"))
                                {
                                    if (s.Contains("-->")) continue;
                                    while ((s = sr.ReadLine()) != null)
                                    {
                                        LineNum++;
                                        if (s.Contains("-->")) break;
                                    }
                                    continue;
                                }

                                //去掉多余的空格
                                s = s.Replace(" =", "=");
                                s = s.Replace("= ", "=");
                                s = s.Replace("< ", "<");
                                s = s.Replace(" <", "<");
                                s = s.Replace("> ", ">");
                                s = s.Replace(" >", ">");

                                // The close test comes before the tag checks, so a value on the
                                // same line as </Question> is not read.
                                if (s.Contains("</Question>")) break;

                                // A later SeqNum element overrides the attribute value. An empty
                                // element is not mapped to 0 here; it fails to parse and ends the
                                // read.
                                start = "<SeqNum>";
                                if (s.Contains(start))
                                {
                                    string l = s.Substring(s.IndexOf(start) + start.Length);
                                    if (l.IndexOf("</") > 0)
                                        l = l.Substring(0, l.IndexOf("</"));
                                    else l = "";
                                    try
                                    {
                                        CurrentQuestion.SeqNum = System.Convert.ToInt32(l);
                                    }
                                    catch (FormatException e)
                                    {
                                        MessageBox.Show("Format Error" + QuestionnaireFileName + ", Line " + LineNum + ": " + e.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                                        return false;
                                    }
                                }

                                start = "<VariableName>";
                                if (s.Contains(start))
                                {
                                    CurrentQuestion.VariableName = s.Substring(s.IndexOf(start) + start.Length);
                                    if (CurrentQuestion.VariableName.IndexOf("</") > 0)
                                        CurrentQuestion.VariableName = CurrentQuestion.VariableName.Substring(0, CurrentQuestion.VariableName.IndexOf("</"));
                                    else CurrentQuestion.VariableName = "";
                                    if (string.IsNullOrEmpty(VariableNames))
                                        VariableNames = CurrentQuestion.VariableName;
                                    else VariableNames += "," + CurrentQuestion.VariableName;
                                    continue;
                                }

                                // Text is cut at the first "</", so question text cannot contain
                                // that sequence.
                                start = "<Text>";
                                if (s.Contains(start))
                                {
                                    CurrentQuestion.Text = s.Substring(s.IndexOf(start) + start.Length);
                                    if (CurrentQuestion.Text.IndexOf("</") > 0)
                                        CurrentQuestion.Text = CurrentQuestion.Text.Substring(0, CurrentQuestion.Text.IndexOf("</"));
                                    else CurrentQuestion.Text = "";
                                    continue;
                                }

                                // Image attributes are only read from a line containing "<Image ".
                                // FileName, Width and Height may stand on one line, as
                                // SaveQuestionnaire writes them.
                                start = "<Image ";
                                if (s.Contains(start))
                                {
                                    start = "FileName=\"";
                                    if (s.Contains(start))
                                    {
                                        CurrentQuestion.ImageFile = s.Substring(s.IndexOf(start) + start.Length);
                                        if (CurrentQuestion.ImageFile.IndexOf("\"") > 0)
                                            CurrentQuestion.ImageFile = CurrentQuestion.ImageFile.Substring(0, CurrentQuestion.ImageFile.IndexOf("\""));
                                        else CurrentQuestion.ImageFile = "";
                                    }

                                    // Width=" and Height=" are searched across the whole line.
                                    // <Image FileName="a.png" Width="300" Height="200"> gives the
                                    // image file a.png with size 300 by 200, and an empty Width or
                                    // Height ends the read with a format error.
                                    start = "Width=\"";
                                    if (s.Contains(start))
                                    {
                                        string l = s.Substring(s.IndexOf(start) + start.Length);
                                        if (l.IndexOf("\"") > 0)
                                            l = l.Substring(0, l.IndexOf("\""));
                                        else l = "";
                                        try
                                        {
                                            CurrentQuestion.ImageWidth = System.Convert.ToInt32(l);
                                        }
                                        catch (FormatException e)
                                        {
                                            MessageBox.Show("Format Error" + QuestionnaireFileName + ", Line " + LineNum + ": " + e.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                                            return false;
                                        }
                                    }
                                    start = "Height=\"";
                                    if (s.Contains(start))
                                    {
                                        string l = s.Substring(s.IndexOf(start) + start.Length);
                                        if (l.IndexOf("\"") > 0)
                                            l = l.Substring(0, l.IndexOf("\""));
                                        else l = "";
                                        try
                                        {
                                            CurrentQuestion.ImageHeight = System.Convert.ToInt32(l);
                                        }
                                        catch (FormatException e)
                                        {
                                            MessageBox.Show("Format Error" + QuestionnaireFileName + ", Line " + LineNum + ": " + e.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                                            return false;
                                        }
                                    }
                                }

                                // Only FileName is read for audio. The continue ends work on the
                                // line only when FileName was found.
                                start = "<Audio ";
                                if (s.Contains(start))
                                {
                                    start = "FileName=\"";
                                    if (s.Contains(start))
                                    {
                                        CurrentQuestion.AudioFile = s.Substring(s.IndexOf(start) + start.Length);
                                        if (CurrentQuestion.AudioFile.IndexOf("\"") > 0)
                                            CurrentQuestion.AudioFile = CurrentQuestion.AudioFile.Substring(0, CurrentQuestion.AudioFile.IndexOf("\""));
                                        else CurrentQuestion.AudioFile = "";
                                        continue;
                                    }
                                }

                                // Video is handled like Image: FileName, then Width and Height
                                // from the same line.
                                start = "<Video ";
                                if (s.Contains(start))
                                {
                                    start = "FileName=\"";
                                    if (s.Contains(start))
                                    {
                                        CurrentQuestion.VideoFile = s.Substring(s.IndexOf(start) + start.Length);
                                        if (CurrentQuestion.VideoFile.IndexOf("\"") > 0)
                                            CurrentQuestion.VideoFile = CurrentQuestion.VideoFile.Substring(0, CurrentQuestion.VideoFile.IndexOf("\""));
                                        else CurrentQuestion.VideoFile = "";
                                    }

                                    // The parsing matches the image case: Width="640" Height="480"
                                    // gives 640 and 480, and an empty value ends the read.
                                    start = "Width=\"";
                                    if (s.Contains(start))
                                    {
                                        string l = s.Substring(s.IndexOf(start) + start.Length);
                                        if (l.IndexOf("\"") > 0)
                                            l = l.Substring(0, l.IndexOf("\""));
                                        else l = "";
                                        try
                                        {
                                            CurrentQuestion.VideoWidth = System.Convert.ToInt32(l);
                                        }
                                        catch (FormatException e)
                                        {
                                            MessageBox.Show("Format Error" + QuestionnaireFileName + ", Line " + LineNum + ": " + e.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                                            return false;
                                        }
                                    }
                                    start = "Height=\"";
                                    if (s.Contains(start))
                                    {
                                        string l = s.Substring(s.IndexOf(start) + start.Length);
                                        if (l.IndexOf("\"") > 0)
                                            l = l.Substring(0, l.IndexOf("\""));
                                        else l = "";
                                        try
                                        {
                                            CurrentQuestion.VideoHeight = System.Convert.ToInt32(l);
                                        }
                                        catch (FormatException e)
                                        {
                                            MessageBox.Show("Format Error" + QuestionnaireFileName + ", Line " + LineNum + ": " + e.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                                            return false;
                                        }
                                    }
                                }

                                // Type is stored as written and does not affect reading, which
                                // accepts every element for any type. SaveQuestionnaire uses Type
                                // to choose which elements to write.
                                start = "<Type>";
                                if (s.Contains(start))
                                {
                                    CurrentQuestion.Type = s.Substring(s.IndexOf(start) + start.Length);
                                    if (CurrentQuestion.Type.IndexOf("</") > 0)
                                        CurrentQuestion.Type = CurrentQuestion.Type.Substring(0, CurrentQuestion.Type.IndexOf("</"));
                                    else CurrentQuestion.Type = "";
                                    continue;
                                }

                                // Kept as one string here. It is split and paired with
                                // OptionalScores only after the closing tag, so the two elements
                                // may appear in either order.
                                start = "<OptionalAnswers>";
                                if (s.Contains(start))
                                {
                                    CurrentQuestion.OptionalAnswers = s.Substring(s.IndexOf(start) + start.Length);
                                    if (CurrentQuestion.OptionalAnswers.IndexOf("</") > 0)
                                        CurrentQuestion.OptionalAnswers = CurrentQuestion.OptionalAnswers.Substring(0, CurrentQuestion.OptionalAnswers.IndexOf("</"));
                                    else CurrentQuestion.OptionalAnswers = "";
                                    continue;
                                }

                                start = "<OptionalScores>";
                                if (s.Contains(start))
                                {
                                    CurrentQuestion.OptionalScores = s.Substring(s.IndexOf(start) + start.Length);
                                    if (CurrentQuestion.OptionalScores.IndexOf("</") > 0)
                                        CurrentQuestion.OptionalScores = CurrentQuestion.OptionalScores.Substring(0, CurrentQuestion.OptionalScores.IndexOf("</"));
                                    else CurrentQuestion.OptionalScores = "";
                                    continue;
                                }

                                start = "<DefaultAnswer>";
                                if (s.Contains(start))
                                {
                                    CurrentQuestion.DefaultAnswer = s.Substring(s.IndexOf(start) + start.Length);
                                    if (CurrentQuestion.DefaultAnswer.IndexOf("</") > 0)
                                        CurrentQuestion.DefaultAnswer = CurrentQuestion.DefaultAnswer.Substring(0, CurrentQuestion.DefaultAnswer.IndexOf("</"));
                                    else CurrentQuestion.DefaultAnswer = "";
                                    continue;
                                }

                                start = "<ScaleLabels>";
                                if (s.Contains(start))
                                {
                                    CurrentQuestion.ScaleLabels = s.Substring(s.IndexOf(start) + start.Length);
                                    if (CurrentQuestion.ScaleLabels.IndexOf("</") > 0)
                                        CurrentQuestion.ScaleLabels = CurrentQuestion.ScaleLabels.Substring(0, CurrentQuestion.ScaleLabels.IndexOf("</"));
                                    else CurrentQuestion.ScaleLabels = "";
                                    continue;
                                }

                                // The else branch leaves l empty for an element with no value, and
                                // the check below maps that to 0 instead of a format error.
                                start = "<ScalePointNumber>";
                                if (s.Contains(start))
                                {
                                    string l = s.Substring(s.IndexOf(start) + start.Length);
                                    if (l.IndexOf("</") > 0)
                                        l = l.Substring(0, l.IndexOf("</"));
                                    else l = "";
                                    try
                                    {
                                        //判断是否为空字符串
                                        if (l != "") CurrentQuestion.ScalePointNumber = System.Convert.ToInt32(l);
                                        else CurrentQuestion.ScalePointNumber = 0;
                                    }
                                    catch (FormatException e)
                                    {
                                        MessageBox.Show("Format Error" + QuestionnaireFileName + ", Line " + LineNum + ": " + e.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                                        return false;
                                    }
                                    continue;
                                }

                                // As with ScalePointNumber, an empty value means 0. SaveQuestionnaire
                                // omits a start point of 1, the question's default.
                                start = "<ScaleStartPoint>";
                                if (s.Contains(start))
                                {
                                    string l = s.Substring(s.IndexOf(start) + start.Length);
                                    if (l.IndexOf("</") > 0)
                                        l = l.Substring(0, l.IndexOf("</"));
                                    else l = "";
                                    try
                                    {
                                        if (l != "") CurrentQuestion.ScaleStartPoint = System.Convert.ToInt32(l);
                                        else CurrentQuestion.ScaleStartPoint = 0;
                                    }
                                    catch (FormatException e)
                                    {
                                        MessageBox.Show("Format Error" + QuestionnaireFileName + ", Line " + LineNum + ": " + e.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                                        return false;
                                    }
                                    continue;
                                }

                                start = "<DefaultScore>";
                                if (s.Contains(start))
                                {
                                    string l = s.Substring(s.IndexOf(start) + start.Length);
                                    if (l.IndexOf("</") > 0)
                                        l = l.Substring(0, l.IndexOf("</"));
                                    else l = "";
                                    try
                                    {
                                        if (l != "") CurrentQuestion.Score = System.Convert.ToDouble(l);
                                        else CurrentQuestion.Score = 0;
                                    }
                                    catch (FormatException e)
                                    {
                                        MessageBox.Show("Format Error" + QuestionnaireFileName + ", Line " + LineNum + ": " + e.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                                        return false;
                                    }
                                    continue;
                                }

                                // Stored as one string. Nothing in this method splits or checks
                                // it.
                                start = "<CorrectAnswers>";
                                if (s.Contains(start))
                                {
                                    CurrentQuestion.CorrectAnswers = s.Substring(s.IndexOf(start) + start.Length);
                                    if (CurrentQuestion.CorrectAnswers.IndexOf("</") > 0)
                                        CurrentQuestion.CorrectAnswers = CurrentQuestion.CorrectAnswers.Substring(0, CurrentQuestion.CorrectAnswers.IndexOf("</"));
                                    else CurrentQuestion.CorrectAnswers = "";
                                    continue;
                                }

                                start = "<Note>";
                                if (s.Contains(start))
                                {
                                    CurrentQuestion.Note = s.Substring(s.IndexOf(start) + start.Length);
                                    if (CurrentQuestion.Note.IndexOf("</") > 0)
                                        CurrentQuestion.Note = CurrentQuestion.Note.Substring(0, CurrentQuestion.Note.IndexOf("</"));
                                    else CurrentQuestion.Note = "";
                                    continue;
                                }
                            }
                            // Once the body has been read, a question with options gets its score
                            // table. OptionalAnswers "A;B;C" with OptionalScores "1;2;3" adds A
                            // with 1, B with 2 and C with 3 to Scores. Neither list is trimmed, so
                            // the entries are used exactly as written.
                            if (!string.IsNullOrEmpty(CurrentQuestion.OptionalAnswers))
                            {
                                Answers = CurrentQuestion.OptionalAnswers.Split(';');
                                Scores = CurrentQuestion.OptionalScores.Split(';');
                                // The count check runs before any score is parsed, so "A;B" with
                                // "1" reports a mismatch rather than a format error. The reported
                                // line is the one where the question ended.
                                if (Answers.Length != Scores.Length)
                                {
                                    MessageBox.Show("Format Error" + QuestionnaireFileName + ", Line " + LineNum + ": Count of answers does not match count of scores", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                                    return false;
                                }
                                try
                                {
                                    // The pairs are added in answer order. CurrentQuestion was
                                    // created for this question, so no entries from an earlier
                                    // read are in its Scores.
                                    for (int i = 0; i < Scores.Length; i++) CurrentQuestion.Scores.Add(Answers[i], System.Convert.ToDouble(Scores[i]));
                                }
                                catch (FormatException e)
                                {
                                    MessageBox.Show("Format Error" + QuestionnaireFileName + ", Line " + LineNum + ": " + e.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                                    return false;
                                }
                            }
                            // Returns to the outer loop to look for the next Question start. If
                            // the file ended inside the question, the next ReadLine returns null
                            // and the method returns true.
                            continue;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Any other exception ends up here with the last counted line, including
                // OverflowException from a number too large for its type. The using block has
                // already closed the reader by this point.
                MessageBox.Show("Error encounted when reading questionnaire file " + QuestionnaireFileName + ", Line " + LineNum + ": " + e.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Overwrites the file, since append is false, in the layout ReadQuestionnaire expects: a
        /// declaration, the Questionnaire start tag with its Name, optional header elements, then
        /// one Question element per list entry with each child on its own line. Values are written
        /// without escaping. ReadQuestionnaire cuts values at a quote, "&lt;/", "//" or "&amp;", so
        /// only values without these read back unchanged. Encoding.UTF8 writes a byte order mark,
        /// which the reading StreamReader detects and skips.
        /// </summary>
        public bool SaveQuestionnaire(string QuestionnaireFileName)
        {
            StreamWriter sw;

            try
            {
                using (sw = new StreamWriter(QuestionnaireFileName, false, Encoding.UTF8))
                {
                    // The declaration matches no tag in ReadQuestionnaire, so it is ignored when
                    // read back.
                    sw.WriteLine("<?xml version=\"1.0\" encoding=\"UTF-8\"?>");
                    // Name is written even when empty. Name="" reads back as an empty name.
                    sw.WriteLine("<Questionnaire Name=\"" + Name + "\">");
                    if(!string.IsNullOrEmpty(Description))
                        sw.WriteLine("\t<Description>" + Description + "</Description>");
                    // Default values 1000 and 1600 are not written. On reading, a file without these
                    // tags gets them back from InitQuestionnaire.
                    if (LayoutWidth != 1000)
                        sw.WriteLine("\t<LayoutWidth>" + LayoutWidth + "</LayoutWidth>");
                    if (MaxLayoutHeight != 1600)
                        sw.WriteLine("\t<MaxLayoutHeight>" + MaxLayoutHeight + "</MaxLayoutHeight>");
                    if (!string.IsNullOrEmpty(Note))
                        sw.WriteLine("\t<Note>" + Note + "</Note>");

                    if (Questions.Count > 0)
                        for (int i = 0; i < Questions.Count; i++)
                        {
                            // SeqNum and VariableName always go on the start line as attributes,
                            // the form the outer reading loop parses. An empty VariableName still
                            // adds an entry to VariableNames when the file is read.
                            sw.WriteLine("\t<Question SeqNum=\"" + Questions[i].SeqNum.ToString() + "\" VariableName=\"" + Questions[i].VariableName + "\">");
                            if (!string.IsNullOrEmpty(Questions[i].Text))
                                sw.WriteLine("\t\t<Text>" + Questions[i].Text + "</Text>");
                            // FileName, Width and Height stay together on one line, the only
                            // layout the image and video readers handle. These lines are written
                            // only when a file name is set.
                            if (!string.IsNullOrEmpty(Questions[i].ImageFile))
                                sw.WriteLine("\t\t<Image FileName=\"" + Questions[i].ImageFile + "\" Width=\"" +
                                    Questions[i].ImageWidth.ToString() + "\" Height=\"" + Questions[i].ImageHeight.ToString() + "\"></Image>");
                            if (!string.IsNullOrEmpty(Questions[i].VideoFile))
                                sw.WriteLine("\t\t<Video FileName=\"" + Questions[i].VideoFile + "\" Width=\"" +
                                    Questions[i].VideoWidth.ToString() + "\" Height=\"" + Questions[i].VideoHeight.ToString() + "\"></Video>");
                            if (!string.IsNullOrEmpty(Questions[i].AudioFile))
                                sw.WriteLine("\t\t<Audio FileName=\"" + Questions[i].AudioFile + "\"></Audio>");
                            if (!string.IsNullOrEmpty(Questions[i].Type))
                                sw.WriteLine("\t\t<Type>" + Questions[i].Type + "</Type>");
                            // Only the listed case labels write options or scale data. For a
                            // question of any other Type these elements are left out of the file,
                            // although ReadQuestionnaire accepts them for every type.
                            switch (Questions[i].Type)
                            {
                                case "多选题":
                                case "单选题":
                                    if (!string.IsNullOrEmpty(Questions[i].OptionalAnswers))
                                        sw.WriteLine("\t\t<OptionalAnswers>" + Questions[i].OptionalAnswers + "</OptionalAnswers>");
                                    if (!string.IsNullOrEmpty(Questions[i].OptionalScores))
                                        sw.WriteLine("\t\t<OptionalScores>" + Questions[i].OptionalScores + "</OptionalScores>");
                                    break;
                                case "评分题":
                                    if (!string.IsNullOrEmpty(Questions[i].ScaleLabels))
                                        sw.WriteLine("\t\t<ScaleLabels>" + Questions[i].ScaleLabels + "</ScaleLabels>");
                                    // A point count of 0 and a start point of 1 are a question's
                                    // defaults, so they are omitted and read back as they were.
                                    if (Questions[i].ScalePointNumber != 0)
                                        sw.WriteLine("\t\t<ScalePointNumber>" + Questions[i].ScalePointNumber.ToString() + "</ScalePointNumber>");
                                    if (Questions[i].ScaleStartPoint != 1)
                                        sw.WriteLine("\t\t<ScaleStartPoint>" + Questions[i].ScaleStartPoint.ToString() + "</ScaleStartPoint>");
                                    break;
                            }
                            if (!string.IsNullOrEmpty(Questions[i].DefaultAnswer))
                                sw.WriteLine("\t\t<DefaultAnswer>" + Questions[i].DefaultAnswer + "</DefaultAnswer>");
                            if (Questions[i].Score != 0)
                                sw.WriteLine("\t\t<DefaultScore>" + Questions[i].Score.ToString() + "</DefaultScore>");
                            if (!string.IsNullOrEmpty(Questions[i].CorrectAnswers))
                                sw.WriteLine("\t\t<CorrectAnswers>" + Questions[i].CorrectAnswers + "</CorrectAnswers>");
                            if (!string.IsNullOrEmpty(Questions[i].Note))
                                sw.WriteLine("\t\t<Note>" + Questions[i].Note + "</Note>");
                            // Each question is closed on its own line. The inner reading loop
                            // needs this line to end the question; without it, the lines of the
                            // following questions would be read into this one.
                            sw.WriteLine("\t</Question>");
                        }
                
                    // The closing root tag matches no check in ReadQuestionnaire and is ignored on
                    // reading.
                    sw.WriteLine("</Questionnaire>");
                }
            }
            catch (Exception e)
            {
                // The using block disposes the writer before this handler runs. Because the file
                // was opened for overwrite, a failure partway through can leave a partly written
                // file.
                MessageBox.Show("Error encounted when saving questionnaire file " + QuestionnaireFileName + ": " + e.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }

            return true;
        }
    }
}
