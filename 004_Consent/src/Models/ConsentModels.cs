namespace ConsentModule.Models
{
    // One consent template (a set of questions), as api/GetTemplates and sample-data/templates.json give it.
    public class TemplatesModel
    {
        public int Number { get; set; }

        public string Template { get; set; }
    }

    // One row per student and template question, as api/GetStudentsList gives it (TemplateQuestionId -1 / StudentAnswerId -1: none).
    public class StudentsListModel
    {
        public string UserName { get; set; }

        /// <summary>
        /// Several rows can share one StudentSliId, one row per template question.
        /// </summary>
        public int StudentSliId { get; set; }

        public string FullName { get; set; }

        public string PictureUrl { get; set; }

        public int TemplateQuestionId { get; set; }

        public string QuestionHeading { get; set; }

        public string QuestionText { get; set; }

        public bool TrueFalseAnswer { get; set; }

        public int StudentAnswerId { get; set; }
    }

    // The consent texts of one language (LCID), as api/GetSettings and sample-data/settings.json give them.
    public class Settings
    {
        /// <summary>
        /// The options page saves the first entry whose LCID equals the selected language's LCID,
        /// so each LCID should appear once.
        /// </summary>
        public int LCID { get; set; }

        public string InfoText { get; set; }

        public string AlertForNoConsent { get; set; }

        public string EmailSubject { get; set; }

        public string EmailBodyPre { get; set; }

        public string EmailBodyPost { get; set; }
    }
}
