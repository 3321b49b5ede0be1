using System;
using System.Collections;
using System.Collections.Generic;

using ixrinia.Communications;
using ixrinia.Repository.Interfaces;

namespace ixrinia.Repository
{
    /// <summary>
    /// Verifies screenIDs in a Group in a given Folder to determine if any conflicts exist based
    /// on client type.
    /// <para>
    /// Conflicts exist when 2 of more Screens could produce the same key based on the presentation space
    /// alone without taking into account the screen dimensions. It is legal for 2 screenIDs to have the
    /// same view of a screen because the key output by the recognizer takes into account screen dimensions.
    /// </para>
    /// </summary>
    public class ScreenIDVerifier : IEnumerable, IEnumerator, IDisposable
    {
        #region Constructors
        public ScreenIDVerifier(IRepository repository)
        {
            m_Repository = repository;
            m_ScrnIDsToVerify = new List<ScreenID>();
            this.Current = new VerifierResult(null, new List<ScreenID>());

            Init();
        }
        #endregion

        #region Nested Classes
        public class VerifierResult
        {
            public VerifierResult(ScreenID current, List<ScreenID> matched)
            {
                this.Current = current;
                this.Matched = matched;
            }

            public ScreenID Current { get; set; }
            public List<ScreenID> Matched { get; set; }
        }
        #endregion

        #region Private Variables
        private readonly IRepository m_Repository;
        private readonly List<ScreenID> m_ScrnIDsToVerify;

        private int m_ID1;
        private int m_ID2;
        private int m_Verify2Index;
        private int m_StartIndex;
        private int m_EndIndex;
        private bool m_NoConflicts;
        private bool m_Disposed = false;
        #endregion

        #region Overloads
        /// <summary>
        /// Destructor
        /// </summary>
        ~ScreenIDVerifier()
        {
        }

        #region IDisposible
        /// <summary>
        /// Explicit dispose method.
        /// </summary>
        public void Dispose()
        {
            m_Disposed = true;
            GC.SuppressFinalize(this);
        }
        #endregion

        #region IEnumerable
        /// <summary>
        /// The verifier is its own enumerator, so a second enumeration needs Reset first.
        /// </summary>
        public virtual IEnumerator GetEnumerator()
        {
            return this;
        }

        public virtual VerifierResult Current
        {
            get;
            private set;
        }

        object IEnumerator.Current
        {
            get { return Current; }
        }

        public virtual bool MoveNext()
        {
            // Pass 1 runs over every ID. Pass 2 runs only if pass 1 found no conflict at all.
            if (m_ID1 < m_ScrnIDsToVerify.Count)
            {
                Current = VerifyScrnID();
                m_ID1++;

                return true;
            }

            else if (m_NoConflicts && m_Verify2Index < m_ScrnIDsToVerify.Count)
            {
                Current = VerifyScrnIDPass2();
                m_Verify2Index++;

                return true;
            }

            return false;
        }

        public virtual void Reset()
        {
            m_ScrnIDsToVerify.Clear();
            Init();
        }
        #endregion
        #endregion

        public int Start => 0;
        /// <summary>
        /// Counts the steps of both passes. For 10 IDs that is 0 to 19, although pass 2 may be
        /// skipped.
        /// </summary>
        public int End => m_ScrnIDsToVerify.Count * 2 - 1;

        private void Init()
        {
            foreach (IScreenID screenID in m_Repository.ScreenIDs)
            {
                var id = screenID as ScreenID;
                if (null == id)
                {
                    continue;
                }

                // Clear results left from any earlier verification.
                id.ConflictingID = null;
                m_ScrnIDsToVerify.Add(id);
            }

            // Narrow the pass-1 comparison range to the span of IDs not yet IsVerified2. With
            // unverified IDs at 3 and 7, Start is 3 and End is 8. If every ID is verified, Start
            // is Count-1 and End is 0, so pass 1 compares nothing.
            m_StartIndex = m_ScrnIDsToVerify.Count - 1;
            m_EndIndex = 0;
            for (int x = 0; x < m_ScrnIDsToVerify.Count; ++x)
            {
                if (!m_ScrnIDsToVerify[x].IsVerified2)
                {
                    if (m_StartIndex > x)
                        m_StartIndex = x;
                    if (m_EndIndex <= x)
                        m_EndIndex = x + 1;
                }

            }

            m_ID1 = 0;
            m_ID2 = 0;
            m_Verify2Index = 0;
            m_NoConflicts = true;
        }

        /// <summary>
        /// Get integer representation of the client type flags.
        /// </summary>
        private static ushort GetClientTypeFromScreenID(ScreenID screenID)
        {
            if (screenID.AnyClient) // If any type, just return 0xFFFF.
            {
                return 0xFFFF;
            }

            ushort clientType = 0;
            if (screenID.SmartClients)
            {
                clientType |= 0x0001;
            }

            if (screenID.ThinClients)
            {
                clientType |= 0x0002;
            }

            return clientType;
        }

        /// <summary>
        /// Check if ID1 conflicts with ID2.
        /// </summary>
        private VerifierResult VerifyScrnID()
        {
            var matched = new List<ScreenID>();
            ScreenID id1 = m_ScrnIDsToVerify[m_ID1];

            // No need to verify excluded, cancel or generated form screenIDs.
            if (ScreenIDFlags.Excluded == (ScreenIDFlags.Excluded & (ScreenIDFlags)id1.Flags))
            {
                return new VerifierResult(id1, matched);
            }
            else if (ScreenIDFlags.Cancel == (ScreenIDFlags.Cancel & (ScreenIDFlags)id1.Flags))
            {
                return new VerifierResult(id1, matched);
            }
            else if (id1.IsGeneratedForm)
            {
                return new VerifierResult(id1, matched);
            }

            var screenRecord = m_Repository.FindByScreenID(id1);
            // IDs with no stored screen have no PS to test, so they cannot conflict from this
            // side.
            if (screenRecord == null)
            {
                return new VerifierResult(id1, matched);
            }
            PresentationSpace ps = screenRecord.HostScreenData.PS;

            //--------------- PASS 1 ---------------
            for (m_ID2 = m_StartIndex; m_ID2 < m_EndIndex; ++m_ID2)
            {
                // Compare only against earlier IDs, so each pair is examined once.
                if (m_ID1 == m_ID2 ||
                    m_ID1 < m_ID2)
                {
                    continue;
                }

                ScreenID id2 = m_ScrnIDsToVerify[m_ID2];

                if (null == id2)
                {
                    continue;
                }

                // Skip a pair already verified on both sides from an earlier run.
                if (id1.IsVerified1 && id2.IsVerified2)
                {
                    continue;
                }

                // 1) skip if IDs are not same locale
                if (!id1.SupportsLocale(id2.Locale))
                {
                    continue;
                }

                // 2) skip if client types do not overlap
                // client types: SmartClients, ThinClients, AnyClient
                ushort clientType1 = GetClientTypeFromScreenID(id1);
                ushort clientType2 = GetClientTypeFromScreenID(id2);
                // AnyClient gives 0xFFFF and overlaps any non-zero type. An ID with neither flag
                // gives 0 and overlaps nothing.
                if (0 == (clientType1 & clientType2))
                {
                    continue;
                }

                // 3) skip if not an external or SW exit IDs with the same dimensions
                if (ScreenIDFlags.Excluded == (ScreenIDFlags.Excluded & (ScreenIDFlags)id2.Flags) ||
                    ScreenIDFlags.Cancel == (ScreenIDFlags.Cancel & (ScreenIDFlags)id2.Flags) ||
                    id2.IsGeneratedForm)
                {
                    continue;
                }

                // WildCardDim on id2 waives the window-size check.
                if ((ScreenIDFlags.WildCardDim != (ScreenIDFlags.WildCardDim & (ScreenIDFlags)id2.Flags)) &&
                    (id2.WindowHeight != id1.WindowHeight ||
                    id2.WindowWidth != id1.WindowWidth))
                {
                    continue;
                }

                // 4) check whether id2 matches the screen of id1.
                bool match = false;

                // wild card mode comparision
                if (ScreenIDFlags.WildCardMode == (ScreenIDFlags.WildCardMode & (ScreenIDFlags)id2.Flags))
                {
                    // Wild-card mode matches the screen anywhere, so window position is not
                    // compared.
                    var results = id2.MatchMoving(ps);
                    if (results.Matched)
                    {
                        match = true;
                    }
                }

                // if NOT wild card mode.
                else
                {
                    // window bounds do not match
                    if (ScreenIDFlags.WildCardDim != (ScreenIDFlags.WildCardDim & (ScreenIDFlags)id2.Flags) &&
                        (id2.WindowRow != id1.WindowRow ||
                        id2.WindowColumn != id1.WindowColumn))
                    {
                        continue;
                    }

                    if (id2.Match(ps, 0, 0))
                    {
                        match = true;
                    }
                }

                // if ids are matched, then save the matched entry
                if (match)
                {
                    m_NoConflicts = false;
                    matched.Add(id2);

                    // set vars for unverification
                    id1.ConflictingID = id2;
                    id2.ConflictingID = id1;
                }
            }


            // 5) set to verified (no conflicts)
            if (!id1.IsVerified1)
            {
                id1.IsVerified1 = true;
                id1.Save();
            }

            return new VerifierResult(id1, matched);
        }

        /// <summary>
        /// Set IDs that are out-of-boundary to verified.
        /// </summary>
        private VerifierResult VerifyScrnIDPass2()
        {
            // Pass 2 marks every ID verified, not only those in the checked range.
            ScreenID screenID = m_ScrnIDsToVerify[m_Verify2Index];

            if (!screenID.IsVerified2)
            {
                screenID.IsVerified2 = true;
                screenID.Save();
            }

            return new VerifierResult(screenID, new List<ScreenID>(0));
        }
    }
}
