#!/usr/bin/env bash
# Test network for runs of the program: a network namespace holding the far end of a veth pair,
# the near end here with an IPv4 address, and the adapters' stand-in (PlugSim) playing the
# adapters of a settings file there. Runs the given command, then removes all it made.
#   bash stubs/plugnet.sh <command ...>
# Names: PLUGNET_NS (plugnet), PLUGNET_IF (spl0, the program's <Interface>), PLUGNET_PEER (spl1),
# PLUGNET_NET (192.0.2), PLUGSIM_SETTINGS (stubs/plugnet.xml).
set -u
here=$(cd "$(dirname "$0")" && pwd)
ns=${PLUGNET_NS:-plugnet}
a=${PLUGNET_IF:-spl0}
b=${PLUGNET_PEER:-spl1}
net=${PLUGNET_NET:-192.0.2}
settings=${PLUGSIM_SETTINGS:-$here/plugnet.xml}
sim=
cleanup() {
    [ -n "$sim" ] && kill "$sim" 2>/dev/null
    ip link del "$a" 2>/dev/null
    ip netns del "$ns" 2>/dev/null
}
cleanup
trap cleanup EXIT
ip netns add "$ns" && ip link add "$a" type veth peer name "$b" netns "$ns" \
    && ip addr add "$net.1/24" dev "$a" && ip link set "$a" up \
    && ip netns exec "$ns" sh -c "ip addr add $net.2/24 dev $b; ip link set $b up; ip link set lo up" || exit 1
ip netns exec "$ns" mono "$here/PlugSim/bin/Debug/net48/PlugSim.exe" "$settings" "$b" &
sim=$!
"$@"
