/*
 * Checks the command line, reads the questionnaire named by the first argument, prints its header
 * and one line per question (with its answer scores when there are any), then saves it to the
 * second path. The exit code is 0 only when both the read and the save succeed.
 */
using System;
using System.Linq;
using System.Text;

namespace Example
{
    /// <summary>
    /// Reads a questionnaire file, prints it, and saves it to another file.
    /// </summary>
    class Program
    {
        static int Main(string[] args)
        {
            // Both paths are needed, so fewer than two arguments prints the usage text and exits
            // with 1.
            if (args.Length < 2)
            {
                Console.WriteLine("usage: Example.exe <questionnaire file> <output file>");
                return 1;
            }

            // UTF-8 output lets non-ASCII names and question text print; the false argument means
            // no byte order mark is emitted.
            Console.OutputEncoding = new UTF8Encoding(false);
            var questionnaire = new UniExpQuestionnaire.UniExpQuestionnaire();
            // On false the library has already shown why in a message box.
            if (!questionnaire.ReadQuestionnaire(args[0])) return 1;

            Console.WriteLine("Name: " + questionnaire.Name);
            Console.WriteLine("Description: " + questionnaire.Description);
            Console.WriteLine("Layout: " + questionnaire.LayoutWidth + " x " + questionnaire.MaxLayoutHeight);
            Console.WriteLine("Variables: " + questionnaire.VariableNames);
            foreach (var question in questionnaire.Questions)
            {
                Console.WriteLine(question.SeqNum + " " + question.VariableName + " [" + question.Type + "] " + question.Text);
                if (question.Scores.Count > 0)
                    Console.WriteLine("    " + string.Join("; ", question.Scores.Select(pair => pair.Key + "=" + pair.Value)));
            }

            return questionnaire.SaveQuestionnaire(args[1]) ? 0 : 1;
        }
    }
}
