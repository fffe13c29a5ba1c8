/*
 * Plain data class for one regulation record: its name, issuing body and date, two category
 * levels, reference number, implementation date, descriptive texts, attached file name, a Disabled
 * flag and who uploaded it and when.
 */
using System;

namespace VelnoNor.Models.BudgetPerformance
{
    /// <summary>
    /// 法规管理模型
    /// </summary>
    public class Regulation
    {
        public int ID { get; set; }

        public string Name { get; set; }

        public string IssuingOrganization { get; set; }

        /// <summary>
        /// Non-nullable DateTime fields read as DateTime.MinValue when never set.
        /// </summary>
        public DateTime IssuingDate { get; set; }

        public string FirstCategory { get; set; }

        public string SecondCategory { get; set; }

        public string ReferenceNumber { get; set; }

        public DateTime ImplementDate { get; set; }

        public string Keyword { get; set; }

        public string Prescription { get; set; }

        public string AdministrativeLevels { get; set; }

        public string FileName { get; set; }

        public string Labels { get; set; }

        public bool Disabled { get; set; }

        public DateTime UploadTime { get; set; }

        public string UploadUser { get; set; }
    }
}
