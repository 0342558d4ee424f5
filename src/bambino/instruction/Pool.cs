/*
 * Recycles Link and Segment objects from two growable arrays instead of allocating new ones for
 * each use. Each array has a cursor on the lowest free slot: a get hands out that slot, marks it
 * in use and moves the cursor forward to the next free or empty slot, creating objects lazily and
 * growing the array when none is left. Returning an object resets it, marks it free and pulls the
 * cursor back if the slot is lower, so every slot below the cursor stays in use. The returnAll
 * methods free everything at once and restart at slot 0.
 */
using System;
using bambino.common.repository;

namespace bambino.instruction {
    /// <summary>
    /// A pool of Bambino object so that memory allocation won't take place
    /// </summary>
    public sealed class Pool {

        /// <summary>
        /// Initial array sizes, also used as the growth step when an array fills.
        /// </summary>
        private const int INITIAL_NUM_LINKS = 100;
        private const int INITIAL_NUM_SEGS = 20;

        private int m_firstAvailableLinkIdx;
        private int m_firstAvailableSegIdx;

        /// <summary>
        /// Slots are created lazily; a null slot has never been handed out.
        /// </summary>
        private MyLink[] m_links;
        private MySegment[] m_segs;

        /// <summary>
        /// Plain instances outside the pooled arrays; they are not MyLink or MySegment, so passing
        /// them to a return method would fail the cast.
        /// </summary>
        public readonly Segment dummySeg = new Segment();
        public readonly Link dummyLink = new Link();

        /// <summary>
        /// Only slot 0 exists at first, so each cursor starts on a real free object.
        /// </summary>
        public Pool() {
            m_links = new MyLink[INITIAL_NUM_LINKS];
            m_segs = new MySegment[INITIAL_NUM_SEGS];

            m_links[0] = new MyLink(0);
            m_firstAvailableLinkIdx = 0;

            m_segs[0] = new MySegment(0);
            m_firstAvailableSegIdx = 0;
        }

        public Link getLink() {
            // The cursor always points at an existing free slot, so this read needs no check.
            MyLink link = m_links[m_firstAvailableLinkIdx];
            m_firstAvailableLinkIdx++;
            link.m_isInPool = false;

            int validIdx = -1;
            // The search starts above the taken slot because every slot below it is already in
            // use.
            for (int i = m_firstAvailableLinkIdx; i < m_links.Length; i++) {
                if (m_links[i] == null) {
                    m_links[i] = new MyLink(i);
                    validIdx = i;
                    break;
                } else if (m_links[i].m_isInPool) {
                    validIdx = i;
                    break;
                }
            }

            // No free slot is left, so the array grows by INITIAL_NUM_LINKS and the first new slot
            // is created. Example: taking slot 99 while slots 0 to 98 are in use grows the array
            // to 200 and moves the cursor to slot 100.
            if (validIdx == -1) {
                int idx = m_links.Length;
                expandLinks();
                m_links[idx] = new MyLink(idx);
                validIdx = idx;
            }

            m_firstAvailableLinkIdx = validIdx;

            return link;
        }

        private void expandLinks() {
            MyLink[] oldLinks = m_links;
            m_links = new MyLink[oldLinks.Length + INITIAL_NUM_LINKS];
            Array.Copy(oldLinks, 0, m_links, 0, oldLinks.Length);
        }

        public void returnLinkToPool(Link link) {
            if (link != null) {
                // The cast requires a link that came from a pool; the stored index, not a search,
                // finds its slot.
                int index = ((MyLink)link).m_idx;
                if (index >= 0 && index < m_links.Length) {
                    m_links[index].m_isInPool = true;
                    m_links[index].reset();
                    // Lowering the cursor keeps the lowest free slot next in line.
                    if (index < m_firstAvailableLinkIdx) {
                        m_firstAvailableLinkIdx = index;
                    }
                }
            }
        }

        public void returnAllLinksToPool() {
            for (int i = 0; i < m_links.Length; i++) {
                if (m_links[i] != null && !m_links[i].m_isInPool) {
                    m_links[i].m_isInPool = true;
                    m_links[i].reset();
                }
            }

            if (m_links.Length < 0) {
                expandLinks();
            }

            // Slot 0 must exist because the cursor restarts there.
            if (m_links[0] == null) {
                m_links[0] = new MyLink(0);
            }

            m_firstAvailableLinkIdx = 0;
        }

        /// <summary>
        /// Same cursor scheme as getLink, applied to segments.
        /// </summary>
        public Segment getSegment() {
            MySegment seg = m_segs[m_firstAvailableSegIdx];
            seg.m_isInPool = false;
            m_firstAvailableSegIdx++;

            int validIdx = -1;
            for (int i = m_firstAvailableSegIdx; i < m_segs.Length; i++) {
                if (m_segs[i] == null) {
                    m_segs[i] = new MySegment(i);
                    validIdx = i;
                    break;
                } else if (m_segs[i].m_isInPool) {
                    validIdx = i;
                    break;
                }
            }

            if (validIdx == -1) {
                int idx = m_segs.Length;
                expandSegs();
                m_segs[idx] = new MySegment(idx);
                validIdx = idx;
            }

            m_firstAvailableSegIdx = validIdx;
            return seg;
        }

        private void expandSegs() {
            MySegment[] oldSegs = m_segs;
            m_segs = new MySegment[oldSegs.Length + INITIAL_NUM_SEGS];
            Array.Copy(oldSegs, 0, m_segs, 0, oldSegs.Length);
        }

        public void returnSegmentToPool(Segment seg) {
            if (seg != null) {
                int index = ((MySegment)seg).m_idx;
                if (index >= 0 && index < m_segs.Length) {
                    m_segs[index].m_isInPool = true;
                    m_segs[index].reset();
                    if (index < m_firstAvailableSegIdx) {
                        m_firstAvailableSegIdx = index;
                    }
                }
            }
        }

        /// <summary>
        /// Frees every segment still in use and restarts the cursor at slot 0.
        /// </summary>
        public void returnAllSegmentsToPool() {
            for (int i = 0; i < m_segs.Length; i++) {
                if (m_segs[i] != null && !m_segs[i].m_isInPool) {
                    m_segs[i].m_isInPool = true;
                    m_segs[i].reset();
                }
            }

            if (m_segs.Length < 0) {
                expandSegs();
            }

            if (m_segs[0] == null) {
                m_segs[0] = new MySegment(0);
            }

            m_firstAvailableSegIdx = 0;
        }


        /// <summary>
        /// Pooled subclasses carry their slot index and a free flag; new objects start free.
        /// </summary>
        internal class MySegment : Segment {
            internal bool m_isInPool;
            internal int m_idx;
            internal MySegment(int index) {
                m_idx = index;
                m_isInPool = true;
            }
        }
        internal class MyLink : Link {
            internal bool m_isInPool;
            internal int m_idx;
            internal MyLink(int index) {
                m_idx = index;
                m_isInPool = true;
            }
        }
    }
}
