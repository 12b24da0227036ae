/*
 * Holds public fields for app and border colors, window orientation and position, screen number,
 * icon flags, border and opacity.
 */
using System;

namespace Ruast {
    public class AppStyle {

        public string appColor;
        public string borderColor;
        public string windowOrientation;
        public string windowPosition;
        public int screenNumber;


        public Boolean taskbarIcon;
        public Boolean notifyIcon;
        public double border;
        public double appOpacity;



    }

}
