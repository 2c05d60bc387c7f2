/*
 * Holds one questionnaire item as public mutable fields for its text, optional image, video and
 * audio, answer options, scale settings and scoring, with no behaviour of its own.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace UniExpQuestionnaire
{
    public class UniExpQuestion
    {
        public String VariableName = "";
        public String Text = "";
        public String ImageFile = "";
        public int ImageWidth = 800;
        public int ImageHeight = 600;
        public String VideoFile = "";
        public int VideoWidth = 800;
        public int VideoHeight = 600;
        public String AudioFile = "";
        public String Type = "";
        public String OptionalAnswers = "";
        public String OptionalScores = "";
        public String DefaultAnswer = "";
        public int SeqNum;
        /// <summary>
        /// The scale counts from 1 by default, while ScalePointNumber stays 0 until it is set.
        /// </summary>
        public int ScaleStartPoint = 1;
        public int ScalePointNumber;
        public String ScaleLabels = "";
        public String CorrectAnswers = "";
        /// <summary>
        /// Starts empty, and the default comparer matches keys case-sensitively, so "Yes" and "yes"
        /// are separate entries.
        /// </summary>
        public Dictionary<String, double> Scores = new Dictionary<string, double>(); // Scoring Map, such as from Answer Strings to scores. 
        public double Score;
        public String Note = "";
    }
}
