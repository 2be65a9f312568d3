/*
 * Entity classes that MyContext maps by their Table names, each taking its Id key from EntityBase
 * and marking mapped properties with Column. JobTests expects the model to hold Task, Constant,
 * CaseParam, CaseParamValue, ClassInfo and MethodInfo, with CaseParamValue keyed by Value, Version
 * and CaseParam instead of Id.
 */
using Tools.Cmn;
using Tools.ThinCmn;

namespace ProjectManager.Cmn
{
    [Table(Name = "pm.Task")]
    public class Task : EntityBase
    {
        /// <summary>
        /// Held as yyyy/mm/dd text, so dates order through the ordinal comparison of
        /// Extensions.Greater.
        /// </summary>
        [Column] public string ActualBeginDate { get; set; }
        [Column] public int FromUser { get; set; }
        [Column] public int RequesterCorp { get; set; }
    }

    [Table(Name = "pm.Constant")]
    public class Constant : EntityBase
    {
        [Column] public int Code { get; set; }
        [Column] public string String { get; set; }
    }

    /// <summary>
    /// Read only through the function pm.fn_Vacation_Get, so its name keeps it out of the model.
    /// </summary>
    [Table(Name = "pm.fn_Vacation_Get(@UserId)")]
    public class Vacation : EntityBase
    {
        [Column] public int Owner { get; set; }
        /// <summary>
        /// JobTests expects it joined to Constant.Code, so seeded kind 9001 prints with that
        /// Constant's String.
        /// </summary>
        [Column] public int VacationKind { get; set; }
        [Column] public string ToDate { get; set; }
    }

    [Table(Name = "pm.CaseParamValue")]
    public class CaseParamValue : EntityBase
    {
        [Column] public string Value { get; set; }
        [Column] public int Version { get; set; }
        [Column] public int CaseParam { get; set; }
    }

    [Table(Name = "pm.CaseParam")]
    public class CaseParam : EntityBase
    {
        [Column] public int Version { get; set; }
    }

    [Table(Name = "pm.ClassInfo")]
    public class ClassInfo : EntityBase
    {
        [Column] public int Version { get; set; }
    }

    [Table(Name = "pm.MethodInfo")]
    public class MethodInfo : EntityBase
    {
        [Column] public int Version { get; set; }
        [Column] public int ClassInfo { get; set; }
    }

    /// <summary>
    /// JobTests expects this type to be outside the model, so querying it throws
    /// InvalidOperationException.
    /// </summary>
    [Table(Name = "pm.MobileDocument")]
    public class MobileDocument : EntityBase { }

    [Table(Name = "pm.ReleaseVersionSHBTask")]
    public class ReleaseVersionSHBTask : EntityBase { }

    [Table(Name = "pm.MobileDocumentAssignment")]
    public class MobileDocumentAssignment : EntityBase { }
}
