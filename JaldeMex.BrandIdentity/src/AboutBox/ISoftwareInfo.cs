using System;
using System.Collections.Generic;

namespace JaldeMex.BrandIdentity.AboutBox
{
    public interface ISoftwareInfo : ISoftwareComponentInfo
    {
        Uri ProductImageUri { get; set; }

        ICopyrightInfo CopyrightInfo { get; set; }

        IEnumerable<ISoftwareComponentInfo> Components { get; }
    }
}
