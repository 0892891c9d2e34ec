/*
 * Enums for code-annotation attributes. Some members are bit combinations: UpdatedContent (6) is
 * ModifyExistingContent (2) plus bit 4, ImplicitUseKindFlags.Default (7) joins Access, Assign and
 * InstantiatedWithFixedConstructorSignature, and WithMembers (3) joins Itself and Members.
 */
namespace FoodJournal.Annotations
{
    public enum AssertionConditionType
    {
        IS_TRUE = 0, 
        IS_FALSE = 1, 
        IS_NULL = 2, 
        IS_NOT_NULL = 3, 
    }
    [System.Flags]
    public enum CollectionAccessType
    {
        None = 0, 
        Read = 1, 
        ModifyExistingContent = 2, 
        UpdatedContent = 6, 
    }
    [System.Flags]
    public enum ImplicitUseKindFlags
    {
        Default = 7, 
        Access = 1, 
        Assign = 2, 
        InstantiatedWithFixedConstructorSignature = 4, 
        InstantiatedNoFixedConstructorSignature = 8, 
    }
    [System.Flags]
    public enum ImplicitUseTargetFlags
    {
        Default = 1, 
        Itself = 1, 
        Members = 2, 
        WithMembers = 3, 
    }
}
