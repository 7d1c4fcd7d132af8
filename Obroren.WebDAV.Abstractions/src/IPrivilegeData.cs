namespace Obroren.WebDAV.Abstractions;


/// <summary>
/// Holds one object-typed property for each privilege, so any value, including null, can be stored
/// for each. Arrays of it are carried by IGrantData and IDenyData.
/// </summary>
public interface IPrivilegeData
{
    object Add { get; set; }
    object All { get; set; }
    object Bind { get; set; }
    object List { get; set; }
    object Preview { get; set; }
    object Read { get; set; }
    object ReadAcl { get; set; }
    object ReadContent { get; set; }
    object ReadCurrentuserPrivilegeSet { get; set; }
    object Unbind { get; set; }
    object Unlock { get; set; }
    object Write { get; set; }
    object WriteAcl { get; set; }
    object WriteContent { get; set; }
    object WriteProperties { get; set; }
}
