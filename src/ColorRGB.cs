using System;

namespace fenrania.logic.Data
{
    public class ColorRGB
    {
        public byte R;
        public byte G;
        public byte B;
        public byte A;

        public ColorRGB()
        {
            R = 255;
            G = 255;
            B = 255;
            A = 255;
        }

        public static ColorRGB FromHSL(double H, double S, double L)
        {
            return FromHSLA(H, S, L, 1);
        }

        public static ColorRGB FromHSLA(double H, double S, double L, double A)
        {
            if (A > 1) A = 1;
            double r = L;
            double g = L;
            double b = L;

            double temp;
            if (L <= 0.5)
                temp = L * (1 + S);
            else
                temp = L + S - (L * S);

            if (temp > 0)
            {
                double temp2 = 2 * L - temp;
                double tempD = (temp - temp2) / temp;
                H *= 6;
                int sextant = (int)H;
                double fsat = H - sextant;
                double vsf = temp * tempD * fsat;
                double tempQ = temp2 + vsf;
                double tempT = temp - vsf;

                switch (sextant)
                {
                    case 0:
                        r = temp;
                        g = tempQ;
                        b = temp2;
                        break;

                    case 1:
                        r = tempT;
                        g = temp;
                        b = temp2;
                        break;

                    case 2:
                        r = temp2;
                        g = temp;
                        b = tempQ;
                        break;

                    case 3:
                        r = temp2;
                        g = tempT;
                        b = temp;
                        break;

                    case 4:
                        r = tempQ;
                        g = temp2;
                        b = temp;
                        break;

                    case 5:
                        r = temp;
                        g = temp2;
                        b = tempT;
                        break;
                }
            }

            ColorRGB rgb = new ColorRGB();

            rgb.R = Convert.ToByte(r * 255);
            rgb.G = Convert.ToByte(g * 255);
            rgb.B = Convert.ToByte(b * 255);
            rgb.A = Convert.ToByte(A * 255);

            return rgb;
        }

        public static float GetHue(int red, int green, int blue)
        {
            return (float)(System.Drawing.Color.FromArgb(red, green, blue).GetHue() / 360);
        }

        public static float GetSaturation(int red, int green, int blue)
        {
            return System.Drawing.Color.FromArgb(red, green, blue).GetSaturation();
        }

        public static float GetBrightness(int red, int green, int blue)
        {
            return System.Drawing.Color.FromArgb(red, green, blue).GetBrightness();
        }
    }
}
