/*
 * Maps a BOSS XML document for XmlSerializer. The header names the source, signature, institution,
 * department and time. The body holds lists of students, teachers, teacher receipts and books.
 * Element names follow the property names unless an attribute renames them. List items take their
 * element name from the item type unless XmlArrayItem sets it.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace ELDANOR.Data.Models.Lending
{
    public class BOSS
    {
        public XmlHeader header { get; set; }
        public XmlBody body { get; set; }

        /// <summary>
        /// AnonymousType makes XmlSerializer treat this nested type as anonymous, so it gets no
        /// named schema type of its own.
        /// </summary>
        [XmlType(AnonymousType = true)]
        public class XmlHeader
        {
            public string sourcesystem { get; set; }
            public string signatur { get; set; }
            public string institutionname { get; set; }
            public int DepartmentCode { get; set; }
            /// <summary>
            /// Read and written in the xs:dateTime text form.
            /// </summary>
            public DateTime datetime { get; set; }
        }

        [XmlType(AnonymousType = true)]
        public class XmlBody
        {
            /// <summary>
            /// Each list is wrapped in an element named after the property, with one element per
            /// item named after the item type, such as Student inside Studentlist.
            /// </summary>
            public List<Student> Studentlist { get; set; }
            public List<Teacher> Teacherlist { get; set; }
            
            /// <summary>
            /// Items here are Teacher2 objects but appear as Teacher elements inside
            /// Teacherreceipt. With IsNullable false, null items are not written as nil elements.
            /// </summary>
            [XmlArrayItem("Teacher", IsNullable = false)]
            public List<Teacher2> Teacherreceipt { get; set; }
            public List<Book> Booklist { get; set; }

            [XmlType(AnonymousType = true)]
            public class Student
            {
                public string SSN { get; set; }

                /// <summary>
                /// Lendings appear as Lending elements inside LendingList.
                /// </summary>
                [XmlArrayItem("Lending", IsNullable = false)]
                public List<Lending> LendingList { get; set; }

                [XmlType(AnonymousType = true)]
                public class Lending
                {
                    public string Subject { get; set; }
                    public string Title { get; set; }
                    public int BookId { get; set; }
                    public string isbn { get; set; }
                    public string Recalled { get; set; }
                }
            }

            [XmlType(AnonymousType = true)]
            public class Book
            {
                /// <summary>
                /// Maps the hyphenated Book-ID element, which is not a valid C# name, onto BookID.
                /// </summary>
                [XmlElement(ElementName="Book-ID")] 
                public int BookID { get; set; }

                public string Title { get; set; }
                public string Subtitle { get; set; }
                public string Isbn { get; set; }
                public string Edition { get; set; }
                public string Year { get; set; }
                public string Author { get; set; }
                public string Publisher { get; set; }
            }

            public class Teacher
            {
                /// <summary>
                /// Reads the ID element into UserID.
                /// </summary>
                [XmlElement(ElementName = "ID")]
                public string UserID { get; set; }
                public string SSN { get; set; }

                [XmlArrayItem("Lending", IsNullable = false)]
                public List<Lending> LendingList { get; set; }

                /// <summary>
                /// Shares the name Lending with the student type but has its own fields, including
                /// a decimal Price.
                /// </summary>
                public class Lending
                {
                    public string Class { get; set; }
                    public string ClassID { get; set; }
                    public string ClassStart { get; set; }
                    public string SubjectCode { get; set; }
                    public string Subject { get; set; }

                    [XmlElement(ElementName = "Book-ID")]
                    public int BookID { get; set; }

                    public string Isbn { get; set; }
                    public decimal Price { get; set; }
                }
            }

            public class Teacher2
            {
                [XmlElement(ElementName="ID")]
                public string UserID { get; set; }
                public string SSN { get; set; }
                public List<Receipt> ReceiptList { get; set; }

                public class Receipt
                {
                    public string Class { get; set; }
                    public string Subject { get; set; }
                    public string Title { get; set; }
                    public int BookId { get; set; }
                    public string Isbn { get; set; }
                    public DateTime Date { get; set; }
                }
            }
        }
    }
}
