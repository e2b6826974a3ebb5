/*
 * Animates the Width of image attachments from a start value to an end value over a given number
 * of milliseconds on a newly started thread, then sets their ScaleDelete. StartThread() drives
 * every item of the collection given to the second constructor, while StartThread(image) drives a
 * single item. The first constructor leaves the collection null, so only the single-image form
 * works with it.
 */
using System;
using MailSender.Interfaces;
using System.Threading;
using System.Collections.ObjectModel;

namespace MailSender.Classes
{
    public class ImageAttachmentThread
    {
        private ObservableCollection<IAttachment> attachments;
        private double startWidth;
        private double endWidth;
        private double duration;
        private double scaleDelete;

        public ImageAttachmentThread(double startWidth, double endWidth, double durationMilis, double scaleDelete)
        {
            this.startWidth = startWidth;
            this.endWidth = endWidth;
            this.duration = durationMilis;
            this.scaleDelete = scaleDelete;
        }

        public ImageAttachmentThread(ObservableCollection<IAttachment> attachments, double startWidth, double endWidth, double durationMilis, double scaleDelete)
        {
            this.attachments = attachments;
            this.startWidth = startWidth;
            this.endWidth = endWidth;
            this.duration = durationMilis;
            this.scaleDelete = scaleDelete;
        }

        /// <summary>
        /// Starts Animationsthread for all Images
        /// </summary>
        public void StartThread()
        {
            // The caller returns at once; the animation runs on its own foreground thread.
            Thread threadSlide = new Thread(run);
            threadSlide.Start();
        }

        /// <summary>
        /// Starts Animationsthread for a spezified Image
        /// </summary>
        /// <param name="image">ImageBitmap</param>
        public void StartThread(ImageAttachment image)
        {
            ParameterizedThreadStart ts = new ParameterizedThreadStart(runImage);
            Thread threadSlide = new Thread(ts);
            threadSlide.Start(image);
        }

        private void run()
        {
            // After a 300 ms pause, each step sets the width in proportion to elapsed time: start
            // 100, end 200, duration 500 ms and 250 ms elapsed give 100 + 100 * 0.5 = 150. With a
            // duration of zero or less the loop is skipped and the end values are applied
            // directly.
            Thread.Sleep(300);
            long startTime = Environment.TickCount;
            long endTime = startTime + (long)duration;

            while (endTime > Environment.TickCount)
            {
                long durationTime = Environment.TickCount - startTime;
                double normalizeTime = durationTime / duration;
                double slideDistance = endWidth - startWidth;
                double Zeitanteil = slideDistance * normalizeTime;
                double actWidth = startWidth + Zeitanteil;

                // Each item is cast to ImageAttachment, so any other IAttachment in the collection
                // throws InvalidCastException.
                foreach (ImageAttachment attachment in attachments)
                {
                    attachment.Width = actWidth;
                }

                System.Threading.Thread.Sleep(40);
            }

            // The last loop step usually stops short of endWidth, so the exact end width is set
            // once the time is up.
            foreach (ImageAttachment attachment in attachments)
            {
                attachment.Width = endWidth;
                attachment.ScaleDelete = scaleDelete;
            }
        }

        public void runImage(object obj)
        {
            // Uses the same interpolation as run, but for one attachment and without the 40 ms
            // wait between steps.
            ImageAttachment attachment = obj as ImageAttachment;
            System.Threading.Thread.Sleep(300);
            long startTime = Environment.TickCount;
            long endTime = startTime + (long)duration;

            while (endTime > Environment.TickCount)
            {
                long durationTime = Environment.TickCount - startTime;
                double normalizeTime = durationTime / duration;
                double slideDistance = endWidth - startWidth;
                double Zeitanteil = slideDistance * normalizeTime;
                double actWidth = startWidth + Zeitanteil;
                attachment.Width = actWidth;
            }

            attachment.Width = endWidth;
            attachment.ScaleDelete = scaleDelete;
        }
    }
}
