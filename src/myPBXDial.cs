using System;
namespace pelvovo.myPBXDial
{
        public class myPBXDial
        {
            // The link schemes that myPBXDial.exe opens.
            public static String[] handlers = new String[]{"tel", "sip", "callto"};
        }
}
