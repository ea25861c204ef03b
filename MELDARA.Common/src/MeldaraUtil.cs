namespace MeldaraUtil
{
    // Namespace named by a using in DataTableProp.cs; nothing in it is used.
}
