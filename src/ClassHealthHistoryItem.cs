/*
 * Holds one health-history entry: a timestamp, seven optional measurements and a list of note
 * indexes, with -1 meaning a measurement was not recorded. Values come in through either
 * constructor, and neither constructor marks the entry as modified. Every property setter sets the
 * modified flag so edited entries can be told apart, and IsModified can be cleared again by the
 * caller.
 */
using System;
using System.Collections.Generic;

namespace MyHealthHistory
{
    public sealed partial class ClassHealthHistoryItem
    {
        /// <summary>
        /// Set by each property setter; the constructors leave it false.
        /// </summary>
        private bool modified = false;

        private DateTimeOffset dateTime = DateTimeOffset.MinValue;
        private int systolic = -1;
        private int diastolic = -1;
        private int pulse = -1;
        private int weight = -1;
        private int glucose = -1;
        private float tempC = -1;
        private int spO2 = -1;
        private List<int> noteIndexes = new List<int>();

        /// <summary>
        /// Leaves tempC and spO2 at -1, so in UpdateTable, entries built this way show empty
        /// temperature and SpO2 columns.
        /// </summary>
        public ClassHealthHistoryItem(DateTimeOffset dateTime, int systolic, int diastolic, int pulse, int weight,  int glucose, List<int> noteIndexes)
        {
            this.dateTime = dateTime;
            this.systolic = systolic;
            this.diastolic = diastolic;
            this.pulse = pulse;
            this.weight = weight;
            this.glucose = glucose;
            // Stores the caller's list reference without copying it, so later changes to that list
            // alter this entry without setting modified.
            this.noteIndexes = noteIndexes;
        }
        
        public ClassHealthHistoryItem(DateTimeOffset dateTime, int systolic, int diastolic, int pulse, int weight, int glucose, float tempC, int spO2, List<int> noteIndexes)
        {
            this.dateTime = dateTime;
            this.systolic = systolic;
            this.diastolic = diastolic;
            this.pulse = pulse;
            this.weight = weight;
            this.glucose = glucose;
            this.tempC = tempC;
            this.spO2 = spO2;
            this.noteIndexes = noteIndexes;
        }

        public DateTimeOffset DateTime
        {
            get { return dateTime; }
            set { dateTime = value; modified = true; }
        }

        public int Systolic
        {
            get { return systolic; }
            set { systolic = value; modified = true; }
        }
        public int Diastolic
        {
            get { return diastolic; }
            set { diastolic = value; modified = true; }
        }
        public int Pulse
        {
            get { return pulse; }
            set { pulse = value; modified = true; }
        }
        public int Weight
        {
            get { return weight; }
            set { weight = value; modified = true; }
        }
        public int Glucose
        {
            get { return glucose; }
            set { glucose = value; modified = true; }
        }
        public float TempC
        {
            get { return tempC; }
            set { tempC = value; modified = true; }
        }
        public int SpO2
        {
            get { return spO2; }
            set { spO2 = value; modified = true; }
        }
        /// <summary>
        /// Returns the stored list itself: adding or removing indexes through it does not set
        /// modified, and only assigning a new list does.
        /// </summary>
        public List<int> NoteIndexes
        {
            get { return noteIndexes; }
            set { noteIndexes = value; modified = true; }
        }

        public bool IsModified { get { return modified; } set { modified = value; } }
    }
}
