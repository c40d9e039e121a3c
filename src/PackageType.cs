/*
 * Three int-backed package kinds with None as zero; only the nonzero members carry Description
 * text.
 */
using System;
using System.ComponentModel;
using System.Data.Linq;

namespace ralmeVio.CMS
{
    public enum PackageType:int
    {
        None = 0,
        [Description("Single Package")]
        SinglePackage = 1,
        [Description("Multiple Packages")]
        MultiplePackages = 2
    }
}
