/*
 * Holds a package's preinstaller steps and compares setups by those steps.
 */
using AlsaNex.Shared.Models;
using System.Collections.Generic;
using System.Linq;

namespace AlsaNex.Shared.Models
{
    public class PackageSetupConfiguration
    {
        public List<ActionStep> Preinstaller { get; set; }
        public override bool Equals(object obj)
        {
            PackageSetupConfiguration packageSetup = obj as PackageSetupConfiguration;
            if (packageSetup == null)
                return false;

            // Equal only when both lists exist and hold equal steps in the same order; a null list
            // on either side gives false.
            if (Preinstaller != null && packageSetup.Preinstaller != null && Preinstaller.SequenceEqual(packageSetup.Preinstaller)
                )
                return true;
            else
                return false;

        }

        public override int GetHashCode()
        {
            // Equal setups have equal step counts, so their hashes agree.
            return Preinstaller?.Count ?? 0;
        }
    }
}
