/*
 * Holds the data recorded for one application: numeric values and string characteristics, each
 * keyed by name. Both maps are allocated in the constructor, so a new instance can be written to
 * at once.
 */
namespace JaldeMex.SutService
{
	using System;
	using System.Xml.Serialization;
	
	[Serializable]
	public sealed class ApplicationInfo
	{
    
    /// <summary>
    /// ApplicationInfo konstruktora
    /// </summary>
    public ApplicationInfo()
    {
        ApplicationValues           = new ValueMap<string, double>();
        ApplicationCharacteristics  = new ValueMap<string, string>();      
    }

    public ValueMap<string, double> ApplicationValues {get; set;}
    public ValueMap<string, string> ApplicationCharacteristics {get; set;}
	}
}
