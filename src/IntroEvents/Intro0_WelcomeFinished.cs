/*
 * Marker event type that passes itself to the generic ZGameEventBase and adds no members.
 */
using UnityEngine;

namespace IntroEvents
{
    public class Intro0_WelcomeFinished : ZGameEventBase<Intro0_WelcomeFinished> {}
}
