/*
 * Bundles a last archive time, a schema version string and a list of GroupInfo objects; nothing is
 * initialized, so the list is null until assigned.
 */
namespace JaldeMex.SutService
{
    using System;
    using System.Collections.Generic;
    using System.Xml.Serialization;

    public sealed class DataInfo
    {
        #region Public properties

        public DateTime _LastArchiveTime { get; set; }
        public string _SchemaVersion { get; set; }
        public List<GroupInfo> _GroupInfos { get; set; }

        #endregion

    }
}
