# Sourced by test.sh and example.sh. start_broker starts the real ActiveMQ from Debian's
# activemq package on 127.0.0.1:61613 (STOMP, no persistence) unless a broker already listens
# there; stop_broker stops only the broker that start_broker started.
BROKER_PID=
BROKER_DIR=

broker_listens() {
    (exec 3<>/dev/tcp/127.0.0.1/61613) 2>/dev/null
}

start_broker() {
    broker_listens && return 0
    BROKER_DIR=$(mktemp -d)
    (cd "$BROKER_DIR" && exec java -Dactivemq.home=/usr/share/activemq -Dactivemq.base="$BROKER_DIR" \
        -Dactivemq.data="$BROKER_DIR" -jar /usr/share/activemq/bin/activemq.jar \
        start 'broker:(stomp://127.0.0.1:61613)?persistent=false&useJmx=false' >"$BROKER_DIR/broker.log" 2>&1) &
    BROKER_PID=$!
    for i in $(seq 1 60); do
        broker_listens && return 0
        sleep 1
    done
    cat "$BROKER_DIR/broker.log"
    return 1
}

stop_broker() {
    if [ -n "$BROKER_PID" ]; then
        kill "$BROKER_PID" 2>/dev/null
        wait "$BROKER_PID" 2>/dev/null
        rm -rf "$BROKER_DIR"
    fi
}
