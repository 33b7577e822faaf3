/*
 * Data shapes for the consent questionnaire. A QuestionListModel bundles a student's questions
 * with heading, text and option rows for each language. Each row is tied back to its question by
 * TemplateQuestionId and to a language by LanguageID. The student page loads one bundle from the
 * server and picks wording by matching LanguageID against the selected language's LCID. It then
 * edits TrueFalseAnswer in place and posts the whole bundle back.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using ConsentModule.Localization;

namespace ConsentModule.Models
{
    public class QuestionListModel
    {
        public string StudentName { get; set; }

        public List<QuestionsModel> Questions { get; set; }

        public List<QuestionsTextModel> QuestionsText { get; set; }

        public List<QuestionsHeadingModel> QuestionsHeading { get; set; }

        public List<QuestionsOptionModel> QuestionsOption { get; set; }
    }

    public class QuestionsModel
    {
        public int TemplateQuestionId { get; set; }

        public bool IsSingleAnswer { get; set; }

        public bool IsTrueFalse { get; set; }

        public bool IsDeleted { get; set; }

        public int MasterQuestionId { get; set; }

        public int TemplateId { get; set; }

        /// <summary>
        /// Null means the student has not answered yet; the student page refuses to save while any
        /// mandatory question is still null.
        /// </summary>
        public bool? TrueFalseAnswer { get; set; }

        public bool IsMandatory { get; set; }
    }

    public class Question
    {
        [Editable(false)]
        [Display(AutoGenerateField = false)]
        public int LanguageID { get; set; }

        [Editable(false)]
        [Display(AutoGenerateField = false)]
        public int TemplateQuestionId { get; set; }



        /// <summary>
        /// Required rejects empty strings by default, so the empty-string default still fails
        /// validation until a heading is entered; the message comes from the missingentry resource
        /// in LanguageStrings.
        /// </summary>
        [Required(ErrorMessageResourceName = "missingentry", ErrorMessageResourceType = typeof(LanguageStrings))]
        public string QuestionHeading { get; set; } = "";



        [Required(ErrorMessageResourceName = "missingentry", ErrorMessageResourceType = typeof(LanguageStrings))]
        public string QuestionText { get; set; } = "";
    }

    public class QuestionsHeadingModel
    {
        public int QuestionHeadingId { get; set; }

        public int TemplateQuestionId { get; set; }

        public string QuestionHeading { get; set; }

        public int LanguageID { get; set; }
    }

    public class QuestionsOptionModel
    {
        public int QuestionOptionId { get; set; }

        public int QuestionOptionTextId { get; set; }

        public int TemplateQuestionId { get; set; }

        public string QuestionOption { get; set; }

        public int LanguageID { get; set; }

        public bool IsSelectedOption { get; set; }
    }

    public class QuestionsTextModel
    {
        public int QuestionTextId { get; set; }

        public int TemplateQuestionId { get; set; }

        public string QuestionText { get; set; }

        public int LanguageID { get; set; }
    }
}
