using System.Diagnostics;
using System.Runtime.CompilerServices;

namespace Util.Common
{
    /// <summary>
    /// 响应头类
    /// </summary>
    public class ResponseHeader
    {
        /// <summary>
        /// Fields are hidden from the debugger so only the properties show; strEncoding alone is
        /// left visible.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string statusCode;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string location;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private bool isGzip;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string contentType;

        private string strEncoding;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private long contentLength;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private bool isChunk;

        /// <summary>
        /// Setters are internal, so only this assembly fills a header and outside callers can only
        /// read it.
        /// </summary>
        public string StrStatusCode
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {

                return null;
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            internal set
            {
            }
        }

        public string Location
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {

                return null;
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            internal set
            {
            }
        }

        public bool IsGzip
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {

                return true;
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            internal set
            {
            }
        }

        public string ContentType
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {

                return null;
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            internal set
            {
            }
        }

        public string StrEncoding
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {

                return null;
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            internal set
            {
            }
        }

        /// <summary>
        /// Held as long so bodies over 2 GB fit. A chunked HTTP response carries no Content-Length
        /// header, so read this together with IsChunk.
        /// </summary>
        public long ContentLength
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {

                return 0L;
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            internal set
            {
            }
        }

        public bool IsChunk
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {

                return true;
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            internal set
            {
            }
        }
    }
}
