/*
 * Declares a component's two names, read-only full name, version, logo location, description and
 * text form.
 */
using System;

namespace JaldeMex.BrandIdentity.AboutBox
{
    public interface ISoftwareComponentInfo
    {
        string Name { get; set; }

        string Name2 { get; set; }

        string FullName { get; }

        string Version { get; set; }

        Uri LogoUri { get; set; }

        string Description { get; set; }

        string ToString();
    }
}
