using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;

namespace Melviren.HDF5.Interop
{
    /// <summary>
    /// Turns the native error stack into readable text and exposes stack queries.
    /// </summary>
    public class H5E
    {
        /// <summary>
        /// Used to specify the direction of an error stack message walk.
        /// </summary>
        public enum DirectionToWalk
        {
            /// <summary>
            /// Walk from active error stack upward
            /// </summary>
            UPWARD = 0,

            /// <summary>
            /// Walk from bottom of stack toward the active position
            /// </summary>
            DOWNWARD = 1
        }

        /// <summary>
        /// Used to specify the type of error message.
        /// </summary>
        public enum ErrorType
        {
            H5E_MAJOR = 0,  /* Major error number */
            H5E_MINOR = 1   /* Minor error number  */
        }

        /// <summary>
        /// The functions passed to H5Ewalk2 need to be of this type
        /// </summary>
        /// <param name="n"> The position of this error in the error stack, where 0 represents the top of the stack.</param>
        /// <param name="err_desc">H5E_error2_t struct containing error information</param>
        /// <param name="client_data">Pointer to client data</param>
        /// <returns>An integer indicating success or failure. A failure value will halt the walk.</returns>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate int WalkDelegate(
                UInt32 n,
                [In] ref MessageDetails err_desc,
                IntPtr client_data);

        /// <summary>
        /// Structure that contains error details in a H5E_error2_t stack item.
        /// </summary>
        public struct MessageDetails
        {
            /// <summary>
            /// Class ID
            /// </summary>
            public int cls_id;

            /// <summary>
            /// Major error ID
            /// </summary>
            public int maj_num;

            /// <summary>
            /// Minor error number
            /// </summary>
            public int min_num;

            /// <summary>
            /// Line in file where error occurs
            /// </summary>
            public uint line;

            /// <summary>
            /// Function in which error occurred
            /// </summary>
            [MarshalAs(UnmanagedType.LPStr)]
            public string func_name;

            /// <summary>
            /// File in which error occurred
            /// </summary>
            [MarshalAs(UnmanagedType.LPStr)]
            public string file_name;

            /// <summary>
            /// Optional supplementary description
            /// </summary>
            [MarshalAs(UnmanagedType.LPStr)]
            public string desc;
        }

        /// <summary>
        /// A delegate used to walk an H5 call stack and return stack
        /// info.
        /// </summary>
        /// <param name="classId"> The class id at the current position in the stack.</param>
        /// <param name="majorNum">The major error number.</param>
        /// <param name="minorNum">The minor error number.</param>
        /// <param name="fileName">The file name where the error occurred.</param>
        /// <param name="functionName">The function that the error occured in.</param>
        /// <param name="lineNumber">The line number the error occurred at.</param>
        /// <returns>An integer indicating whether the walk should continue donwn the stack or not. Values greater than zero indicate
        /// continuing. Values 0 or lower will halt the walk.</returns>
        public delegate int WalkStackDelegate(int classId, int majorNum, int minorNum, string fileName, string functionName, string lineNumber);

        [DllImport(H5.hdf5DllWindows, CallingConvention = CallingConvention.Cdecl)]
        private static extern int H5Eget_current_stack();

        [DllImport(H5.hdf5DllWindows, CallingConvention = CallingConvention.Cdecl)]
        private static extern Int64 H5Eget_num(int estack_id);

        [DllImport(H5.hdf5DllWindows, CallingConvention = CallingConvention.Cdecl)]
        private static extern Int64 H5Eget_msg(int mesg_id, UInt64 mesg_type, IntPtr mesg, UInt64 size);

        [DllImport(H5.hdf5DllWindows, CallingConvention = CallingConvention.Cdecl)]
        private static extern UInt64 H5Eget_class_name(int mesg_id, IntPtr mesg, UInt64 size);

        [DllImport(H5.hdf5DllWindows, CallingConvention = CallingConvention.Cdecl)]
        private static extern int H5Ewalk2(int estack_id, DirectionToWalk direction, [MarshalAs(UnmanagedType.FunctionPtr)] WalkDelegate func, IntPtr client_data);

        /// <summary>
        /// Retrieves current stack information for HDF5 error and outputs a string for the information.
        /// </summary>
        /// <param name="stackTrace">The output system message that provides the error stack information.</param>
        public static void GetMessageInformation(out string stackTrace)
        {

            // Entries are collected first and formatted afterwards, so no native message lookups
            // run during the walk itself.
            List<MessageDetails> messageCollection = new List<MessageDetails>();

            StringBuilder hdf5CallStack = new StringBuilder();

            // walk the HDF5 error stack
            WalkDelegate WalkHdf5StackFunction = new WalkDelegate(
                (uint errorIdx, ref MessageDetails errorDescription, IntPtr clientData) =>
                {
                    // populate the exception with information about what happened
                    MessageDetails details = errorDescription;
                    // The struct is copied, so its strings are already managed copies once
                    // marshalled.
                    messageCollection.Add(details);
                    // Returning 0 keeps the walk going through every entry.
                    return 0;
                }
            );

            // Formats one entry as "#index: file, line N in func : desc", followed by the major
            // and minor message lines.
            WalkDelegate OutputHdf5StackFunction = new WalkDelegate(
                  (uint errorIndex, ref MessageDetails errorDescription, IntPtr clientData) =>
                  {
                      // Message type is passed as 0 and is ignored when the text is read.
                      UInt64 noStream = 0;

                      // output the magical string.
                      hdf5CallStack.AppendFormat("#{0}: ", errorIndex);
                      hdf5CallStack.Append(Path.GetFileName(errorDescription.file_name));
                      hdf5CallStack.Append(", ");
                      hdf5CallStack.Append("line ");
                      hdf5CallStack.Append(errorDescription.line);
                      hdf5CallStack.Append(" in ");
                      hdf5CallStack.Append(errorDescription.func_name);
                      hdf5CallStack.Append(" : ");
                      hdf5CallStack.Append(errorDescription.desc);
                      hdf5CallStack.AppendLine();

                      // marshal memory
                      using (MarshalBLT marshaller = new MarshalBLT())
                      {
                      // get the major error
                      // get the size of the buffer we need to allocate
                      Int64 retval = H5Eget_msg(errorDescription.maj_num, noStream, IntPtr.Zero, 0);
                      if (retval < 0)
                      {
                          return (int)retval;
                      }

                          // allocate a string representing the data
                          String stringBuffer = new String(' ', (int)retval) + '\0';

                          // allocate a string pointer
                          IntPtr stringPtr = marshaller.Alloc(stringBuffer);

                          // get the major error
                          retval = H5Eget_msg(errorDescription.maj_num, noStream, stringPtr, (UInt64)retval + 1UL);

                          // check return value for failure
                          if (retval < 0)
                          {
                              return (int)retval;
                          }

                          // concatenate
                          hdf5CallStack.AppendLine(MarshalUtility.PtrToStringUTF8(stringPtr));

                      // get the minor error
                      // get the size of the buffer we need to allocate
                      retval = H5Eget_msg(errorDescription.min_num, noStream, IntPtr.Zero, 0);
                      if (retval < 0)
                      {
                          return (int)retval;
                      }

                          // allocate a string representing the data
                          stringBuffer = new String(' ', (int)retval) + '\0';
                          // A fresh buffer holds the minor message text. The earlier one is still
                          // freed when the marshaller is disposed.
                          stringPtr = marshaller.Alloc(stringBuffer);

                          // get the minor error
                          retval = H5Eget_msg(errorDescription.min_num, noStream, stringPtr, (UInt64)retval + 1UL);

                          // check return value for failure
                          if (retval < 0)
                          {
                              return (int)retval;
                          }

                          // concatenate
                          hdf5CallStack.AppendLine(MarshalUtility.PtrToStringUTF8(stringPtr));
                      }

                      // Zero lets the caller's loop continue to the next entry.
                      return 0;
                  }
            );

            // Stack id 0 names the default error stack, walked from the active end upward.
            H5Ewalk2(0, DirectionToWalk.UPWARD, WalkHdf5StackFunction, IntPtr.Zero);

            // Entries are renumbered from 0 in the order collected, independent of the native
            // index.
            uint index = 0;
            foreach (MessageDetails details in messageCollection)
            {
                MessageDetails errorDesc = details;
                // A local copy is required because a foreach variable cannot be passed by
                // reference.
                OutputHdf5StackFunction(index++, ref errorDesc, IntPtr.Zero);
            }

            // An empty stack yields an empty string.
            stackTrace = hdf5CallStack.ToString();
        }

        /// <summary>
        /// Returns a <see cref="H5ErrorMessageId"/> representing the current error stack.
        /// </summary>
        public static H5ErrorMessageId CurrentStack
        {
            get
            {
                // The returned stack id is not checked, so a failure appears as a negative Id.
                int h5Id = H5Eget_current_stack();
                return new H5ErrorMessageId(h5Id);
            }
        }

        /// <summary>
        /// Gets the number of error messages on an hdf5 error message stack.
        /// </summary>
        /// <param name="stackId">The stack to query for error messages.</param>
        /// <returns>The number of error messages on the stack.</returns>
        public static ulong NumberOfMessages(H5ErrorMessageId stackId)
        {
            // A count of zero means the stack holds no messages.
            Int64 count = H5Eget_num(stackId.Id);
            if (count < 0)
            {
                throw new HDF5Exception("H5Eget_num failed in HDF5.");
            }
            return (ulong)count;
        }
    }
}
