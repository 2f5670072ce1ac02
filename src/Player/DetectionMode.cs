/*
 * Declares a four-value enum, start, evnt, enter and exit, numbered 0 to 3.
 */
namespace AlriVex {
	public enum DetectionMode {
		start,
		evnt,
		enter,
		exit
	}
}
