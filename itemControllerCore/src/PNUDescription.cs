/*
 * Plain data record for one parameter entry: its PNU, subindex, display name, value type and
 * read-only flag.
 */
using System;

namespace item.ControllerCore
{
    public class PNUDescription
    {
        public ProfiBusPNU PNU;
        public int SubIndex;
        public string DisplayName;
        public Type Type;
        public bool IsReadOnly;
    }
}
