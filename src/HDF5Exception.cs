/*
 * Carries an HDF5 failure message; Message returns the constructor's text instead of the base
 * Exception message.
 */
using System;

namespace Melviren.HDF5.Interop
{
    public class HDF5Exception : Exception
    {
        private readonly String hdf5Message;
        
        public HDF5Exception(String message)
        {
            this.hdf5Message = message;
        }

        public override String Message
        {
           get { return hdf5Message; }
        }
    }
}
