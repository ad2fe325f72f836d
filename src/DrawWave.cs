/*
 * Records readings in a ring buffer, writes them out as CSV and draws the recent dose rate as a
 * line graph into the given PictureBox. The caller sets the upper y limit with SetDoseRate and the
 * time span with SetTime, then feeds readings through SetData and redraws with DrawPictureBox. The
 * time span also picks a storage mode that all three methods read: above 100 each reading fills
 * ten interpolated slots, otherwise one. ClearData drops the buffer, so the next SetData starts a
 * new recording from its own first reading.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.IO;
using System.Text;
using System.Drawing.Drawing2D;

namespace SimpleDosimeter
{
    public class DrawWave
    {
        readonly PictureBox pictureBox;

        /// <summary>
        /// Never assigned, so it stays 0 and the y axis always starts at zero.
        /// </summary>
        readonly double dataMin;
        double dataMax;
        /// <summary>
        /// Set by SetTime; the x axis runs from 0 to this value, and it picks one or ten slots per
        /// reading.
        /// </summary>
        int dataSize;
        /// <summary>
        /// Slots written so far, kept between the capacity and twice the capacity once the ring has
        /// wrapped.
        /// </summary>
        int dataCount;
        /// <summary>
        /// Rows 0 to 3 hold dose rate, total dose, exposure time and pulse count; the 100000
        /// columns form the ring.
        /// </summary>
        double [,]data;
        /// <summary>
        /// The previous reading, used as the start point for interpolating the next one.
        /// </summary>
        double rate;
        double dose;

        public DrawWave(PictureBox box)
        {
            pictureBox = box;
        }

        public void SetDoseRate(double doseRate)
        {
            dataMax = doseRate;
        }

        public void SetTime(int time)
        {
            dataSize = time;
        }

        public void SetData(double doseRate, double totalDose, double exposureTime, double pulseCount)
        {
            // The first reading after construction or ClearData allocates the ring and seeds the
            // previous reading with itself, so all of its slots hold the same values.
            if (data == null)
            {
                data = new double[4, 100000];
                dataCount = 0;
                rate = doseRate;
                dose = totalDose;
            }
            int samples;
            // The mode is read on every call, and SaveData and DrawPictureBox read it again to
            // know how many slots make one reading, so readings are assumed to be stored in one
            // mode.
            if (dataSize > 100)
            {
                samples = 10;
            }
            else
            {
                samples = 1;
            }
            // At 10 samples, the step from the previous reading is split into 10 linear samples.
            // For example, a rate going from 0.5 to 1.5 stores 0.6, 0.7 ... 1.5. Exposure time and
            // pulse count are copied unchanged into each.
            for (int n = 1; n <= samples; n++)
            {
                int index = dataCount % data.GetLength(1);
                data[0, index] = rate + (doseRate - rate) / samples * n;
                data[1, index] = dose + (totalDose - dose) / samples * n;
                data[2, index] = exposureTime;
                data[3, index] = pulseCount;

                dataCount++;
                // On reaching twice the capacity the count drops back to the capacity, not to
                // zero, so a count at or above the capacity still marks the ring as full while
                // count modulo capacity still gives the next slot: 200000 becomes 100000, slot 0.
                if (dataCount >= data.GetLength(1) * 2)
                {
                    dataCount = data.GetLength(1);
                }
            }
            // Kept as the start point for the next call's interpolation.
            rate = doseRate;
            dose = totalDose;
        }

        public void SaveData(string path)
        {
            // The file is overwritten and encoded as Shift_JIS; with no data it is left empty,
            // without even the header.
            using (StreamWriter sw = new StreamWriter(path, false, Encoding.GetEncoding("shift_jis")))
            {
                if (data != null)
                {
                    int limit;
                    int index;

                    double time = 0.0;
                    sw.WriteLine("時間 [ms],線量 [mGy],線量率 [mGy/s],照射時間 [ms],パルス数");
                    // Before wrapping, output starts at slot 0. After wrapping, dataCount -
                    // capacity is the next write slot, which holds the oldest sample. In 10-sample
                    // mode each row reads the last of its 10 samples, 9 slots on: the reading.
                    if (dataCount < data.GetLength(1))
                    {
                        index = 0;
                        if(dataSize > 100)
                        {
                            // Every reading adds ten slots, so the slot count divided by 10 gives
                            // the number of rows; 250 slots give 25 rows.
                            limit = dataCount / 10;
                        }
                        else
                        {
                            limit = dataCount;
                        }
                    }
                    else
                    {
                        // A full ring gives 10000 rows in ten-slot mode or 100000 rows otherwise.
                        index = dataCount - data.GetLength(1);
                        if (dataSize > 100)
                        {
                            limit = data.GetLength(1) / 10;
                        }
                        else
                        {
                            limit = data.GetLength(1);
                        }
                    }
                    while(limit > 0)
                    {
                        // The index keeps growing past the capacity, so each read is taken modulo
                        // the capacity to wrap around the ring.
                        int i = index % data.GetLength(1);
                        if (dataSize > 100)
                        {
                            i = (index + 9) % data.GetLength(1);
                            // Columns follow the header, so total dose from row 1 comes before
                            // dose rate from row 0.
                            sw.WriteLine(time.ToString("F0") + "," + data[1, i].ToString("F3") + "," + data[0, i].ToString("F3") + "," + data[2, i].ToString("F0") + "," + data[3, i].ToString("F0"));
                            index += 10;
                            // The time column steps by 1.0 per reading here and by 0.1 in one-slot
                            // mode, starting at 0.
                            time += 1.0;
                        }
                        else
                        {
                            sw.WriteLine(time.ToString("F1") + "," + data[1, i].ToString("F3") + "," + data[0, i].ToString("F3") + "," + data[2, i].ToString("F1") + "," + data[3, i].ToString("F0"));
                            index++;
                            time += 0.1;
                        }
                        limit--;
                    }
                }
            }
        }

        public void ClearData()
        {
            data = null;
        }

        public void DrawPictureBox()
        {
            int width = pictureBox.Width;
            int height = pictureBox.Height;
            int divide = 4;

            // Widths of 68 or less would make the margin zero, so nothing is drawn and the
            // previous image stays.
            if(width > 68 && height > 0)
            {
                int margin = width / 68;
                // The margin scales with the width: a 680-pixel box gives margin 10 and a left
                // strip of 70 + 2 = 72 pixels.
                int xMargin = margin * 7 + margin / 4;
                double maxY = dataMax;
                double minY = dataMin;

                Bitmap bmp = new Bitmap(width, height);
                Graphics gra = Graphics.FromImage(bmp);

                Pen penT = new Pen(Color.Green, 1.0f);
                Pen penL = new Pen(Color.Cyan, 1.0f);

                Font fnt = new Font("ＭＳ ゴシック", margin);

                width -= xMargin;
                // The bottom band is the left strip scaled by height over plot width, but at least
                // four margins: with width 680 and height 400 the plot is 608 wide, 72 * 400 / 608
                // = 47 beats 40, and the plot height becomes 353.
                if(xMargin * height / width < margin * 4)
                {
                    height -= margin * 4;
                }
                else
                {
                    height -= xMargin * height / width;
                }

                gra.FillRectangle(Brushes.Black, xMargin, 0, width, height);
                gra.DrawRectangle(penT, xMargin, 0, width, height);
                penT.DashStyle = DashStyle.Dot;
                // With divide at 4 this draws three dotted lines each way, splitting the plot into
                // a 4 by 4 grid.
                for(int i=1; i<divide; i++)
                {
                    gra.DrawLine(penT, width * i / divide + xMargin, 0, width * i / divide + xMargin, height);
                    gra.DrawLine(penT, xMargin, height * i / divide, width + xMargin, height * i / divide);
                }

                if (data != null)
                {
                    Point[] points = null;

                    // SetData has written at least one slot whenever data is set, so this is the
                    // newest slot, and the walk goes backwards from it.
                    int index = (dataCount - 1) % data.GetLength(1);
                    int size, limit;
                    // Size is the number of readings that span the full x axis, one per time unit
                    // in ten-slot mode or ten per unit otherwise; limit is how many readings are
                    // present, capped at that span.
                    if (dataSize > 100)
                    {
                        size = dataSize;
                        if (dataCount > dataSize * 10) limit = dataSize;
                        else limit = dataCount / 10;
                    }
                    else
                    {
                        size = dataSize * 10;
                        if (dataCount > dataSize * 10) limit = dataSize * 10;
                        else limit = dataCount;
                    }

                    while (limit > 0)
                    {
                        // The newest reading gets the largest limit and the oldest gets 1, which
                        // lands at xMargin + 1, so a short trace grows from the left and a full
                        // one reaches the right edge.
                        int pointX = (width - 1) * (limit - 1) / (size - 1) + xMargin + 1;
                        int pointY;
                        if ((maxY - minY) > 0)
                        {
                            // Values map from maxY at the top to zero at the bottom: with height
                            // 353 and maxY 2, a rate of 0.5 gives 353 * 1.5 / 2 = 264.75,
                            // truncated to 264; values above maxY go off the top.
                            pointY = (int)(height * (maxY - data[0, index]) / (maxY - minY));
                        }
                        else
                        {
                            // With no y range every point is put on the bottom line.
                            pointY = height;
                        }

                        if (points == null)
                        {
                            points = new Point[1];
                        }
                        else
                        {
                            Array.Resize<Point>(ref points, points.Length + 1);
                        }
                        points[points.Length - 1] = new Point(pointX, pointY);

                        int samples;
                        if (dataSize > 100)
                        {
                            samples = 10;
                        }
                        else
                        {
                            samples = 1;
                        }
                        // Step back one reading, ten slots or one, wrapping below slot 0 to the
                        // last slot of the ring.
                        while (samples > 0)
                        {
                            index--;
                            if (index < 0)
                            {
                                index = data.GetLength(1) - 1;
                            }
                            samples--;
                        }
                        limit--;
                    }
                    // DrawLines needs at least two points, so a single reading draws no trace.
                    if (points != null && points.Length > 1)
                    {
                        gra.DrawLines(penL, points);
                    }
                }

                // This polygon fills the left strip and the bottom band in dark grey, covering any
                // part of the trace that fell below the plot, and forms the background for the
                // labels.
                Point[] pointBase = {
                    new Point(pictureBox.Width, height + 1),
                    new Point(xMargin, height + 1),
                    new Point(xMargin, 0),
                    new Point(0, 0),
                    new Point(0, pictureBox.Height),
                    new Point(pictureBox.Width, pictureBox.Height)
                };
                SolidBrush brushBase = new SolidBrush(Color.FromArgb(255, 64, 64, 64));
                gra.FillPolygon(brushBase, pointBase);

                // The x labels run from 0 to dataSize at each grid line, and the y labels from
                // maxY down to zero.
                gra.DrawString(String.Format("{0, 10:F1}", 0), fnt, Brushes.White, margin * 2, height + margin / 2);
                gra.DrawString(String.Format("{0, 10:F1}", dataSize), fnt, Brushes.White, pictureBox.Width - margin * 7 - margin / 4, height + margin / 2);
                gra.DrawString(String.Format("{0, 10:F3}", maxY), fnt, Brushes.White, 0, 0);
                gra.DrawString(String.Format("{0, 10:F3}", minY), fnt, Brushes.White, 0, height - margin);
                for (int i = 1; i < divide; i++)
                {
                    gra.DrawString(String.Format("{0, 10:F1}", (double)dataSize * i / divide), fnt, Brushes.White, margin * 2 + width * i / divide, height + margin / 2);
                    gra.DrawString(String.Format("{0, 10:F3}", maxY - (maxY - minY) * i / divide), fnt, Brushes.White, 0, height * i / divide - margin / 2);
                }
                gra.DrawString("時間 [ms]", fnt, Brushes.White, pictureBox.Width / 2, pictureBox.Height - margin * 7 / 4);
                // After the rotation x and y are in rotated space, so a negative x moves the
                // vertical title down the left edge.
                gra.RotateTransform(270.0f);
                gra.DrawString("線量率 [mGy/s]", fnt, Brushes.White, -pictureBox.Height / 2 - margin * 3, margin / 2);

                // The pens, brush, font and Graphics are released once drawing is done; the bitmap
                // itself is handed to the PictureBox.
                penT.Dispose();
                penL.Dispose();
                brushBase.Dispose();
                fnt.Dispose();
                gra.Dispose();

                // The replaced image is released here, as nothing else holds it.
                pictureBox.Image?.Dispose();
                pictureBox.Image = bmp;
            }
        }
    }
}
