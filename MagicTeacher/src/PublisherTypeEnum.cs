/// <summary>
/// The edition the program is built as. Common, Default, OLD and OrdinaryVersion are older names of the TORRAVIO edition.
/// </summary>
public enum PublisherTypeEnum
{
    Undefine,
    TORRAVIO,
    PEP,
    AldaDexTORRAVIO,
    AldaDexPEP,
    Common = TORRAVIO,
    Default = TORRAVIO,
    OLD = TORRAVIO,
    OrdinaryVersion = TORRAVIO
}
