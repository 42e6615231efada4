/*
 * Tags a navigable class with the GUID key that NavigationServiceBase maps to its type.
 */
namespace ZenroLia.Framework.Service
{
    public class NavigationComAttribute : Attribute
    {
        public string GUID { get; set; } = string.Empty;
    }
}
