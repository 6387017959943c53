/*
 * Adds an image path and name to a talk message; each setter stores the new value and raises a
 * change notification only when it differs from the current one, so repeated equal assignments
 * stay silent.
 */
using System;
using Autodesk.SmartMonkey.DBAPI;
using Autodesk.SmartMonkey.Contract;

namespace Autodesk.SmartMonkey.DBAPI
{
    [System.Serializable]
    public class ImageMessageDecorator : TalkMessageDecoratorBase
    {
        private string _imagePath;
        private string _imageName;

        public string ImagePath
        {
            get { return _imagePath; }
            set
            {
                if (value != _imagePath)
                {
                    _imagePath = value;
                    NotifyPropertyChanged("ImagePath");
                }
            }
        }

        public string ImageName
        {
            get { return _imageName; }
            set
            {
                if (value != _imageName)
                {
                    _imageName = value;
                    NotifyPropertyChanged("ImageName");
                }
            }
        }

        public void NotifyFinishLoading(SendOrSaveStatus status)
        {
            this.SendOrSaveStatus = status;
            IsLoading = false;
            // ImagePath is announced again without changing, so bindings reread the image once
            // loading has finished.
            NotifyPropertyChanged("ImagePath");
        }
    }
}
