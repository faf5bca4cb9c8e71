/*
 * Declares the enumerations of this namespace's protobuf contract, each mapped by protobuf-net
 * through ProtoContract and ProtoEnum attributes. The numeric Value of each member is what goes on
 * the wire, and the Name strings repeat the member names. Changing a Value therefore changes how
 * stored or received numbers are read, while renaming a member in C# alone does not. Most of these
 * enums start at 1, so the CLR default 0 names no member; RoleType starts at 0, and State has no
 * member with value 3.
 */
namespace eldetec.cpm.api {
  [global::ProtoBuf.ProtoContract(Name=@"ClientType")]
  public enum ClientType
  {

            [global::ProtoBuf.ProtoEnum(Name=@"ClientTypePerson", Value=1)]
    ClientTypePerson = 1,
            [global::ProtoBuf.ProtoEnum(Name=@"ClientTypePersonLegalEntity", Value=2)]
    ClientTypePersonLegalEntity = 2,
            [global::ProtoBuf.ProtoEnum(Name=@"ClientTypeLegalEntity", Value=3)]
    ClientTypeLegalEntity = 3
  }
  
  /// <summary>
  /// This is separate from System.DayOfWeek. Here Monday is 1 and Sunday is 7, while
  /// System.DayOfWeek uses Sunday 0 and Monday 1, so a plain cast matches Monday through Saturday
  /// but turns Sunday's 0 into no member.
  /// </summary>
  [global::ProtoBuf.ProtoContract(Name=@"DayOfWeek")]
  public enum DayOfWeek
  {

            [global::ProtoBuf.ProtoEnum(Name=@"Monday", Value=1)]
    Monday = 1,
            [global::ProtoBuf.ProtoEnum(Name=@"Tuesday", Value=2)]
    Tuesday = 2,
            [global::ProtoBuf.ProtoEnum(Name=@"Wednesday", Value=3)]
    Wednesday = 3,
            [global::ProtoBuf.ProtoEnum(Name=@"Thursday", Value=4)]
    Thursday = 4,
            [global::ProtoBuf.ProtoEnum(Name=@"Friday", Value=5)]
    Friday = 5,
            [global::ProtoBuf.ProtoEnum(Name=@"Saturday", Value=6)]
    Saturday = 6,
            [global::ProtoBuf.ProtoEnum(Name=@"Sunday", Value=7)]
    Sunday = 7
  }
  
  [global::ProtoBuf.ProtoContract(Name=@"Gender")]
  public enum Gender
  {

            [global::ProtoBuf.ProtoEnum(Name=@"Male", Value=1)]
    Male = 1,
            [global::ProtoBuf.ProtoEnum(Name=@"Female", Value=2)]
    Female = 2
  }
  
  /// <summary>
  /// Member names follow culture names with an underscore in place of the hyphen, e.g. de_DE for
  /// "de-DE", and the values run from 1 to 11 in declaration order.
  /// </summary>
  [global::ProtoBuf.ProtoContract(Name=@"Language")]
  public enum Language
  {

            [global::ProtoBuf.ProtoEnum(Name=@"de_DE", Value=1)]
    de_DE = 1,
            [global::ProtoBuf.ProtoEnum(Name=@"en_GB", Value=2)]
    en_GB = 2,
            [global::ProtoBuf.ProtoEnum(Name=@"nl_NL", Value=3)]
    nl_NL = 3,
            [global::ProtoBuf.ProtoEnum(Name=@"es_ES", Value=4)]
    es_ES = 4,
            [global::ProtoBuf.ProtoEnum(Name=@"nl_BE", Value=5)]
    nl_BE = 5,
            [global::ProtoBuf.ProtoEnum(Name=@"fr_BE", Value=6)]
    fr_BE = 6,
            [global::ProtoBuf.ProtoEnum(Name=@"sv_SE", Value=7)]
    sv_SE = 7,
            [global::ProtoBuf.ProtoEnum(Name=@"da_DK", Value=8)]
    da_DK = 8,
            [global::ProtoBuf.ProtoEnum(Name=@"no_NO", Value=9)]
    no_NO = 9,
            [global::ProtoBuf.ProtoEnum(Name=@"it_IT", Value=10)]
    it_IT = 10,
            [global::ProtoBuf.ProtoEnum(Name=@"fr_FR", Value=11)]
    fr_FR = 11
  }
  
  /// <summary>
  /// Values 1 to 12 match DateTime.Month, so casting a month number gives the matching member; 3
  /// gives March.
  /// </summary>
  [global::ProtoBuf.ProtoContract(Name=@"Month")]
  public enum Month
  {

            [global::ProtoBuf.ProtoEnum(Name=@"January", Value=1)]
    January = 1,
            [global::ProtoBuf.ProtoEnum(Name=@"February", Value=2)]
    February = 2,
            [global::ProtoBuf.ProtoEnum(Name=@"March", Value=3)]
    March = 3,
            [global::ProtoBuf.ProtoEnum(Name=@"April", Value=4)]
    April = 4,
            [global::ProtoBuf.ProtoEnum(Name=@"May", Value=5)]
    May = 5,
            [global::ProtoBuf.ProtoEnum(Name=@"June", Value=6)]
    June = 6,
            [global::ProtoBuf.ProtoEnum(Name=@"July", Value=7)]
    July = 7,
            [global::ProtoBuf.ProtoEnum(Name=@"August", Value=8)]
    August = 8,
            [global::ProtoBuf.ProtoEnum(Name=@"September", Value=9)]
    September = 9,
            [global::ProtoBuf.ProtoEnum(Name=@"October", Value=10)]
    October = 10,
            [global::ProtoBuf.ProtoEnum(Name=@"November", Value=11)]
    November = 11,
            [global::ProtoBuf.ProtoEnum(Name=@"December", Value=12)]
    December = 12
  }
  
  /// <summary>
  /// An unset periodicity is the explicit member PeriodicityNotSet with value 1, not
  /// default(Periodicity), which is 0 and names no member.
  /// </summary>
  [global::ProtoBuf.ProtoContract(Name=@"Periodicity")]
  public enum Periodicity
  {

            [global::ProtoBuf.ProtoEnum(Name=@"PeriodicityNotSet", Value=1)]
    PeriodicityNotSet = 1,
            [global::ProtoBuf.ProtoEnum(Name=@"PeriodicitySingle", Value=2)]
    PeriodicitySingle = 2,
            [global::ProtoBuf.ProtoEnum(Name=@"PeriodicityMonthly", Value=3)]
    PeriodicityMonthly = 3,
            [global::ProtoBuf.ProtoEnum(Name=@"PeriodicityQuarterly", Value=4)]
    PeriodicityQuarterly = 4,
            [global::ProtoBuf.ProtoEnum(Name=@"PeriodicityYearly", Value=5)]
    PeriodicityYearly = 5,
            [global::ProtoBuf.ProtoEnum(Name=@"PeriodicityWeekly", Value=6)]
    PeriodicityWeekly = 6
  }
  
  [global::ProtoBuf.ProtoContract(Name=@"PublishActionType")]
  public enum PublishActionType
  {

            [global::ProtoBuf.ProtoEnum(Name=@"Print", Value=1)]
    Print = 1,
            [global::ProtoBuf.ProtoEnum(Name=@"Email_Link", Value=2)]
    Email_Link = 2,
            [global::ProtoBuf.ProtoEnum(Name=@"Email_PDF", Value=3)]
    Email_PDF = 3
  }
  
  /// <summary>
  /// Unlike the other enums here it starts at 0, so default(RoleType) is UserDefined.
  /// </summary>
  [global::ProtoBuf.ProtoContract(Name=@"RoleType")]
  public enum RoleType
  {

            [global::ProtoBuf.ProtoEnum(Name=@"UserDefined", Value=0)]
    UserDefined = 0,
            [global::ProtoBuf.ProtoEnum(Name=@"ClientManager", Value=1)]
    ClientManager = 1
  }
  
  [global::ProtoBuf.ProtoContract(Name=@"SizeCategoryOfCorporateEntity")]
  public enum SizeCategoryOfCorporateEntity
  {

            [global::ProtoBuf.ProtoEnum(Name=@"Small", Value=1)]
    Small = 1,
            [global::ProtoBuf.ProtoEnum(Name=@"Medium", Value=2)]
    Medium = 2,
            [global::ProtoBuf.ProtoEnum(Name=@"Large", Value=3)]
    Large = 3
  }
  
  /// <summary>
  /// The values are 1, 2, 4, 5 and 6 with no member for 3, so stepping by adding 1 breaks at the
  /// gap: StateNotStarted + 1 is 3, not StateStarted, while StateStarted + 1 is StateCompleted.
  /// </summary>
  [global::ProtoBuf.ProtoContract(Name=@"State")]
  public enum State
  {

            [global::ProtoBuf.ProtoEnum(Name=@"StateNotSet", Value=1)]
    StateNotSet = 1,
            [global::ProtoBuf.ProtoEnum(Name=@"StateNotStarted", Value=2)]
    StateNotStarted = 2,
            [global::ProtoBuf.ProtoEnum(Name=@"StateStarted", Value=4)]
    StateStarted = 4,
            [global::ProtoBuf.ProtoEnum(Name=@"StateCompleted", Value=5)]
    StateCompleted = 5,
            [global::ProtoBuf.ProtoEnum(Name=@"StateApproved", Value=6)]
    StateApproved = 6
  }
  
  [global::ProtoBuf.ProtoContract(Name=@"TransmitType")]
  public enum TransmitType
  {

            [global::ProtoBuf.ProtoEnum(Name=@"Paper", Value=1)]
    Paper = 1,
            [global::ProtoBuf.ProtoEnum(Name=@"Electronic", Value=2)]
    Electronic = 2
  }

}
