/*
 * Wraps the cloud filter's CF_PIN_STATE in a struct with implicit conversions both ways, so a pin
 * state passes between this library's types and the API calls without a cast. Equality, hashing
 * and text all come from the wrapped value.
 */
using static Vanara.PInvoke.CldApi;

namespace LibSync
{
    /// <summary>
    /// Whether a file's data is kept on this machine. It converts both ways with the API's pin state.
    /// </summary>
    public readonly struct PinStatus
    {
        private readonly CF_PIN_STATE _state;

        private PinStatus(CF_PIN_STATE state)
        {
            _state = state;
        }

        public static readonly PinStatus Unspecified = CF_PIN_STATE.CF_PIN_STATE_UNSPECIFIED;

        public static readonly PinStatus Pinned = CF_PIN_STATE.CF_PIN_STATE_PINNED;

        public static readonly PinStatus Unpinned = CF_PIN_STATE.CF_PIN_STATE_UNPINNED;

        public static readonly PinStatus Excluded = CF_PIN_STATE.CF_PIN_STATE_EXCLUDED;

        /// <summary>
        /// This conversion is what lets the static fields above be set directly from enum values.
        /// </summary>
        public static implicit operator PinStatus(CF_PIN_STATE state) => new PinStatus(state);

        public static implicit operator CF_PIN_STATE(PinStatus status) => status._state;

        public static bool operator ==(PinStatus a, PinStatus b) => a._state == b._state;

        public static bool operator !=(PinStatus a, PinStatus b) => a._state != b._state;

        public override bool Equals(object obj) => obj is PinStatus other && other._state == _state;

        /// <summary>
        /// The hash is the enum value, so states that compare equal always hash the same.
        /// </summary>
        public override int GetHashCode() => (int)_state;

        public override string ToString() => _state.ToString();
    }
}
