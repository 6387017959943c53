using Autodesk.SmartMonkey.Contract.DataContracts;
using Autodesk.SmartMonkey.DBAPI;
using Autodesk.SmartMonkey.Utility;
using SmartMonkey.Common;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Autodesk.SmartMonkey.Utilities;
using System.Windows;

namespace Autodesk.SmartMonkey
{
    /// <summary>
    /// Builds text, image or file decorators, both for local echoes of outgoing messages and for
    /// messages from the server.
    /// </summary>
    public class TalkMessageDecoratorFactory
    {
        /// <summary>
        /// Local client create temp message for user feedback when sending message to server
        /// </summary>
        /// <param name="currentUser"></param>
        /// <param name="message"></param>
        /// <param name="filePath"></param>
        /// <param name="chatType"></param>
        /// <returns></returns>
        public static TalkMessageDecoratorBase CreateTempMessageByThisClient(UserDTO currentUser, string message,
            string filePath,ChatType chatType)
        {
            if (currentUser == null)
            {
                return null;
            }

            

            // when send file message , the import parameter is fileName as a file path
            // when send normal text message , the import parameter is the normal text message.

            if (string.IsNullOrEmpty(filePath)) {
                //If we don't have the file path , we think this message is normal text message
                TextMessageDecorator decorator = new TextMessageDecorator();

                decorator.Message = message;

                decorator.TimeStamp = DateTime.UtcNow;
                decorator.FromUserId = UserService.GetCurrentUserId();
                decorator.FromUserName = currentUser.DisplayName;
                decorator.FromUserThumbnail = currentUser.AvatarPath;
                decorator.ChatType = chatType;

                return decorator;
            }
            else {
                //We have a file path so we should sent a file 
                string fileExt, fileName;
                RemoteFileHelper.GetFileInfo(filePath, out fileName, out fileExt);

                //Send file
                //Image mean image 
                if (FileUtilities.IsImageFileExt(fileExt)) {
                    ImageMessageDecorator decorator = new ImageMessageDecorator();

                    //Copy the data to decorator
                    decorator.Message = message;

                    decorator.TimeStamp = DateTime.UtcNow;
                    decorator.FromUserId = UserService.GetCurrentUserId();
                    decorator.FromUserName = currentUser.DisplayName;
                    decorator.FromUserThumbnail = currentUser.AvatarPath;
                    decorator.ChatType = chatType;

                    // Local path, so the image shows before the upload finishes.
                    decorator.ImagePath = filePath;
                    decorator.ImageName = fileName;

                    return decorator;
                } else {
                    //Not a image file
                    //Just a normal file

                    FileMessageDecorator decorator = new FileMessageDecorator();

                    //Copy the data to decorator
                    decorator.Message = message;

                    decorator.TimeStamp = DateTime.UtcNow;
                    decorator.FromUserId = UserService.GetCurrentUserId();
                    decorator.FromUserName = currentUser.DisplayName;
                    decorator.FromUserThumbnail = currentUser.AvatarPath;
                    decorator.ChatType = chatType;

                    decorator.FileName = fileName;
                    // Holds the local path until the server copy replaces this entry.
                    decorator.FileUrl = filePath;
                    decorator.FileIcon = FileUtilities.GetIcon(fileExt);

                    // Only file echoes start as Sending. Text and image echoes keep their default
                    // status.
                    decorator.SendOrSaveStatus = SendOrSaveStatus.SendingPending;

                    return decorator;
                }
            }
        }

        /// <summary>
        /// Create a message from server response . Most of the message work here is to copy data 
        /// </summary>
        /// <param name="rmd"></param>
        /// <returns></returns>
        public static TalkMessageDecoratorBase CreateMessageFromServerResponse(Message_Get_Response rmd) {
            if (rmd == null) {
                return null;
            }

            // create temp message for current talk page
            if (rmd.Files == null || rmd.Files.Count() == 0) {
                //this is a normal text message
                TextMessageDecorator decorator = new TextMessageDecorator();

                //Copy the Data to decorator
                decorator.Message = rmd.Message;

                decorator.TimeStamp = rmd.SendTime;

                decorator.FromUserId = rmd.FromUser.Id;
                decorator.FromUserName = rmd.FromUser.UserName;
                decorator.FromUserThumbnail = rmd.FromUser.AvatarPath;
                decorator.ChatType = rmd.ChatType;

                decorator.MessageId = rmd.Id;

                return decorator;
            }
            List<FileData> listFile = rmd.Files.ToList();
            // Returns null when the first file entry is null, so no decorator is made from an
            // empty slot.
            if (listFile == null || listFile.Count < 1 || listFile[0] == null) {
                return null;
            }
            
            
            //Get first file info since we don't support multi-files in one message yet 
            FileData samplefile = listFile[0];

            //It's a file not a text message

            //If it's an image file , create a simple image message

            if (FileUtilities.IsImageFileExt(samplefile.FileExt))
            {
                var imgDecorator = new ImageMessageDecorator();

                imgDecorator.Message = rmd.Message;

                imgDecorator.TimeStamp = rmd.SendTime;

                imgDecorator.FromUserId = rmd.FromUser.Id;
                imgDecorator.FromUserName = rmd.FromUser.UserName;
                imgDecorator.FromUserThumbnail = rmd.FromUser.AvatarPath;

                imgDecorator.MessageId = rmd.Id;
                imgDecorator.ChatType = rmd.ChatType;

                //Display image file in app
                imgDecorator.ImageName = string.Format("{0}.{1}", samplefile.FileName, samplefile.FileExt);

                string cacheFilePath = FileUtilities.ConvertFileIdToImgPath(samplefile.FileId, samplefile.FileExt);
                imgDecorator.ImagePath = cacheFilePath;

                FileInfo cacheFileInfo = new FileInfo(cacheFilePath);
                try {
                    // A zero-length cached file counts as not yet downloaded. The entry then falls
                    // through to SavingPending.
                    if (cacheFileInfo.Exists && cacheFileInfo.Length > 0) {
                        return imgDecorator;
                    }
                } catch (Exception ex) {
                    LogUtilities.LogWarn(typeof(TalkMessageDecoratorFactory), ex.ToString(), ex);
                }

                //image not downloaded yet: pending, so the talk page downloads it
                imgDecorator.SendOrSaveStatus = SendOrSaveStatus.SavingPending;
                return imgDecorator;
            }

            // create file message for current talk page
            //We send it as normal file message
            var fileDecorator = new FileMessageDecorator();

            //Copy the data from service response to decorator
            fileDecorator.Message = rmd.Message;

            fileDecorator.TimeStamp = rmd.SendTime;

            fileDecorator.FromUserId = rmd.FromUser.Id;
            fileDecorator.FromUserName = rmd.FromUser.UserName;
            fileDecorator.FromUserThumbnail = rmd.FromUser.AvatarPath;
            fileDecorator.ChatType = rmd.ChatType;

            fileDecorator.MessageId = rmd.Id;

            // Empty id when ContainsFile is false, even though a file entry exists.
            fileDecorator.FileId = rmd.ContainsFile ? rmd.Files.FirstOrDefault().FileId : "";

            fileDecorator.FileName = string.Format("{0}.{1}", samplefile.FileName, samplefile.FileExt);
            fileDecorator.FileUrl = samplefile.FileUrl;
            fileDecorator.FileIcon = FileUtilities.GetIcon(samplefile.FileExt);

            return fileDecorator;
        }
    }
}
