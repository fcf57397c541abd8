/*
 * Carries one capability flag for a stream device, IsUseTSS, which starts false and is a plain
 * read/write property with no other logic.
 */
using System;

namespace Trinity.Services.RenderingManager
{
    internal class DeviceCapabilites
    {
        private Boolean _IsUseTSS=false;
        public Boolean IsUseTSS 
        {
            get
            {
                return _IsUseTSS;
            }
            set
            {
                _IsUseTSS = value;
            }
        }
    }
}
