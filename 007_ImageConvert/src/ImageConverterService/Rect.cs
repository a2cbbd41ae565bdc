namespace ImageConverterService
{
    /// <summary>
    /// Helper class Rect.
    /// Represents a rectangle with width, height and aspectratio.
    /// </summary>
    class Rect
    {
        private int _width;
        private int _height;
        
        private bool _retainAspectratio;
        private double _aspectratio;

        public int Width
        {
            get { return this._width; }
            set
            {
                this._width = value;
                if (this._retainAspectratio)
                {
                    // The ratio stays fixed, so truncation does not build up over repeated sets: a
                    // ratio of 1.5 and width 100 give height 66.
                    this._height = (int)(this._width / this._aspectratio);
                }
                else
                {
                    // Without retaining, the new width redefines the ratio against the current
                    // height.
                    this._aspectratio = (double)this._width / (double)this._height;
                }
            }
        }

        public int Height
        {
            get { return this._height; }
            set
            {
                this._height = value;
                if (this._retainAspectratio)
                {
                    this._width = (int)(this._height * this._aspectratio);
                }
                else
                {
                    this._aspectratio = (double)this._width / (double)this._height;
                }
            }
        }

        public bool RetainAspectratio
        {
            get { return this._retainAspectratio; }
            set { this._retainAspectratio = value; }
        }

        public double Aspectratio
        {
            get { return this._aspectratio; }
        }

        public Rect(int width, int height, bool retainAspectratio)
        {
            this._width = width;
            this._height = height;
            this._retainAspectratio = retainAspectratio;
            // Double division, so a zero height gives an infinite or NaN ratio rather than an
            // exception.
            this._aspectratio = (double)this._width / (double)this._height;
        }

        /// <summary>
        /// Fit this Rect inside another...
        /// </summary>
        /// <param name="boundingRect"></param>
        /// <returns>The current instance modified to fit inside the bounding rect (also returns the modified instance)</returns>
        public Rect FitInside(Rect boundingRect)
        {            
            // Example with the ratio retained: 400x300 inside 200x100 gives 200x150 here, then
            // 133x100 below.
            this.Width = boundingRect.Width;
            if (this.Height > boundingRect.Height || this.Width > boundingRect.Width)
            {
                //-Fitting by width has made the height too large:
                this.Height = boundingRect.Height;                
            }
            return this;
        }

    }
}
