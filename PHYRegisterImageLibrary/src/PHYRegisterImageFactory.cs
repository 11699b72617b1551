/*
 * Loads a register image from an XML file and returns it only after CheckBuisnessLogic succeeds;
 * otherwise it throws an ArgumentException whose message is the image's collected error text.
 */
using System;
using CoreLibrary.Serialization;

namespace PHYRegisterImageLibrary
{
    public class PHYRegisterImageFactory
    {
        public static PHYRegisterImage LoadRegisterImage(string registerImagePath)
        {
            XMLSerialize serializer = new XMLSerialize();
            serializer.SetPath(registerImagePath);

            PHYRegisterImage loadedImage = serializer.LoadObjectgraph<PHYRegisterImage>();
            if (loadedImage.CheckBuisnessLogic())
            {
                return loadedImage;
            }
            else
            {
                throw new ArgumentException(loadedImage.InvalidFormat);
            }
        }
    }
}
