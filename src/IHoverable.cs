/*
 * Declares a pair of callbacks for entering and leaving a hover state.
 */
using UnityEngine;

public interface IHoverable {
    void OnHoverEnter();
    void OnHoverExit();
}
