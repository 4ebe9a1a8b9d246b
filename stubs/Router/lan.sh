#!/usr/bin/env bash
# Stand-in for the Wi-Fi LAN a phone shares with a ConnecT router: two network namespaces made for this run (the
# phone's and the router's), joined by a veth pair on 10.213.47.0/24, a private subnet that no code names, with no
# route anywhere else. The router stand-in (Router.dll, built) listens on port 80 at .1 in its namespace; then the
# given command runs in the phone's namespace (.50, loopback up) and everything is torn down when it ends.
# Needs root and iproute2.   Usage: stubs/Router/lan.sh COMMAND [ARGS...]
set -euo pipefail
here=$(cd "$(dirname "$0")" && pwd)
net=10.213.47
phone=dalvotra-phone-$$ router=dalvotra-router-$$
state=$(mktemp -d)
router_pid=
cleanup() {
    set +e
    [ -n "$router_pid" ] && kill "$router_pid" 2>/dev/null && wait "$router_pid" 2>/dev/null
    ip netns del "$phone" 2>/dev/null
    ip netns del "$router" 2>/dev/null
    rm -rf "$state"
}
trap cleanup EXIT
trap 'exit 130' INT TERM
ip netns add "$phone"
ip netns add "$router"
ip link add "dvp$$" type veth peer name "dvr$$"
ip link set "dvp$$" netns "$phone"
ip link set "dvr$$" netns "$router"
ip -n "$phone" addr add "$net.50/24" dev "dvp$$"
ip -n "$router" addr add "$net.1/24" dev "dvr$$"
for ns in "$phone" "$router"; do ip -n "$ns" link set lo up; done
ip -n "$phone" link set "dvp$$" up
ip -n "$router" link set "dvr$$" up
ip netns exec "$router" dotnet "$here/bin/Debug/net10.0/Router.dll" --listen "$net.1:80" --state "$state/router.json" \
    >"$state/router.log" 2>&1 &
router_pid=$!
for _ in $(seq 50); do
    ip netns exec "$phone" bash -c "exec 3<>/dev/tcp/$net.1/80" 2>/dev/null && break
    sleep 0.2
done
ip netns exec "$phone" "$@"
