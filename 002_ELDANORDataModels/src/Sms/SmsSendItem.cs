/*
 * One SMS send request: the message, recipients given as activities and users, an optional
 * template ID, and flags for copies, replies and future students. Message and SendCopyToPhone
 * start empty, and both lists start null.
 */
using System.Collections.Generic;
using ELDANOR.Common;

namespace ELDANOR.Data.Models.Sms
{
    public class SmsSendItem
    {
        public string Message { get; set; } = "";
        public string SendCopyToPhone { get; set; } = "";
        public List<string> Activities { get; set; }
        public List<SmsUserItem> Users { get; set; }
        public int? TemplateId { get; set; }

        public bool SendCopyToMyPhone { get; set; }
        public bool AllowReplyToSms { get; set; }
        public bool SendCopyToOwnMail { get; set; }

        public bool IncludeFutureStudents { get; set; }

        public bool UpdateActivitiesSmsPhoneNumbersAllowReplyToSms { get; set; }
        public bool UpdateActivitiesSmsPhoneNumbersSendCopyToMyPhone { get; set; }
    }
}
