namespace Galnovia
{
    /// <summary>
    /// Type of a value kept by PersistentData; none marks an unknown key.
    /// </summary>
    public enum VarType
    {
        none,
        intType,
        floatType,
        stringType,
        boolType,
        longType
    }
}
